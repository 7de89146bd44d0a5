/*
 * Runs a local HttpListener as the registration server, posts the register message to a form, and
 * checks the query that was sent, the settings file and what zulu receives. Answer serves one
 * request on a task and returns its query, so a test awaits that query only after posting. A reply
 * of three lines registers the device, and a reply of two lines fails. The version test reads
 * zulu.ini directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using GalviVia;
using WindowsMessages;
using Xunit;

namespace TransportManager.Tests
{
    /// <summary>
    /// Registration against a registration server this test runs.
    /// </summary>
    public class RegistrationTests
    {
        /// <summary>
        /// Answers the next request with the reply text and hands back its query.
        /// </summary>
        static Task<string> Answer(HttpListener server, string reply)
        {
            // GetContext blocks until a request comes, so it runs on a task while the form makes
            // its request.
            return Task.Run(() =>
            {
                HttpListenerContext context = server.GetContext();
                // The reply lines are the registration ID, the device ID and then the password;
                // the failing test leaves the password out.
                byte[] body = Encoding.ASCII.GetBytes(reply);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                return context.Request.Url.Query;
            });
        }

        static HttpListener Listen()
        {
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + Device.RegistrationPort + "/");
            server.Start();
            return server;
        }

        [Fact]
        public async Task RegisteringSavesTheCredentialsAndStartsTheServices()
        {
            Device.WriteSettings("");
            // A fresh ID on each run keeps frames from earlier runs out of Device.Sent.
            string id = "R" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string password = Device.Register(id);
            using (HttpListener server = Listen())
            using (TestForm form = new TestForm())
            using (Zulu zulu = new Zulu())
            {
                Task<string> query = Answer(server, "123456\r\n" + id + "\r\n" + password);
                form.Post(WM.REGISTER_NOW_FCA_TM);
                form.StopSlingshotBots();

                // deviceID is empty because the settings hold no device yet.
                Assert.Equal("?deviceID=&platform=ViperPro&version=" + GlobalInfo.viperVersion, await query);
                string settings = File.ReadAllText(Device.SettingsFile);
                Assert.Contains("<device-id>" + id + "</device-id>", settings);
                Assert.Contains("<registration-id>123456</registration-id>", settings);
                Assert.Contains("<everest-code>" + password + "</everest-code>", settings);
                Assert.Equal(new[] { "PowerOn", "PowerOff" }, Device.Sent(id, "FrameEvent*").Select(f => f["EventType"]));
                // Only postings starting with 4456 or 44557 are compared, in this order: a try
                // with 1, REG_1, the outbox check, then a try with 0.
                Assert.Equal(new[] { (int)WM.REG_TRY_TM_FCA + " 1 0", (int)WM.REG_1_TM_FCA + " 0 0", (int)WM.CHECK_FOR_OUTBOX_TM_FCA + " 0 0", (int)WM.REG_TRY_TM_FCA + " 0 0" },
                    zulu.Received.Where(r => r.StartsWith("4456") || r.StartsWith("44557")));
            }
        }

        [Fact]
        public async Task AFailedRegistrationClearsTheCredentials()
        {
            string id = "F" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (RegisteredDevice device = new RegisteredDevice())
            using (Zulu zulu = new Zulu())
            {
                using (HttpListener server = Listen())
                {
                    Task<string> query = Answer(server, "123456\r\n" + id);
                    device.Form.Post(WM.REGISTER_NOW_FCA_TM);
                    Assert.Equal("?deviceID=" + device.ID + "&platform=ViperPro&version=" + GlobalInfo.viperVersion, await query);
                }
                Assert.DoesNotContain("device-id", File.ReadAllText(Device.SettingsFile));
                Assert.Equal((int)Status.Flag.NO_TMV_REQ, GlobalInfo.flags.GetStatus() & (int)Status.Flag.NO_TMV_REQ);
                Assert.Contains((int)WM.REG_FAIL_TM_FCA + " 0 0", zulu.Received);

                GlobalInfo.settings.DeviceID = device.ID;
                GlobalInfo.settings.EverestCode = "code";
                device.Form.Post(WM.REGISTER_NOW_FCA_TM);
                // The failed attempt clears the IDs set just before it, and zulu gets a second
                // REG_FAIL.
                Assert.Null(GlobalInfo.settings.DeviceID);
                Assert.Null(GlobalInfo.settings.EverestCode);
                Assert.Equal(2, zulu.Received.Count(r => r == (int)WM.REG_FAIL_TM_FCA + " 0 0"));
            }
        }

        [Fact]
        public void ViperVersionComesFromZuluIni()
        {
            Device.WriteSettings("");
            using (TestForm form = new TestForm())
            {
                File.WriteAllLines(@"c:\viper\data\zulu.ini", new[] { "[system]", "viper.system.buildversion=1.045", "viper.system.majorversion=4", "viper.system.minorversion=1.2", "viper.system.maintversion=3" });
                // Major 4, minor 1.2 without its dot, maint 3 and build 1.045 without its dot are
                // joined with underscores.
                Assert.Equal("4_12_3_1045", form.GetViperVersion());

                File.Delete(@"c:\viper\data\zulu.ini");
                // With no zulu.ini the version is empty.
                Assert.Equal(string.Empty, form.GetViperVersion());
            }
        }
    }
}
