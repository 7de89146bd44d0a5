/*
 * Starts TestForm or Program.Main against settings written for each test, and checks the globals,
 * windows and log records that result. GlobalInfo's statics outlive a test, so anything one test
 * turns on is reset in a finally. The exception test runs Main on its own STA thread and answers
 * the ERROR prompt from the test thread. The DNS test runs InitializeDNS in an empty folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GalviVia;
using Xunit;

namespace TransportManager.Tests
{
    /// <summary>
    /// The start reads the device's files and shows or hides the windows, and an
    /// exception out of it asks whether to restart.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void DebugModeShowsTheDebugWindowWithLogRecords()
        {
            // an empty element before them does not swallow the settings that follow
            Device.WriteSettings("<device-id /><debug-mode>true</debug-mode><poll-time-min>7</poll-time-min>");
            using (TestForm form = new TestForm())
            {
                try
                {
                    Assert.True(GlobalInfo.debugMode);
                    // Seven minutes becomes 7 × 60 × 1000 = 420000 ms.
                    Assert.Equal(7 * 60 * 1000, GlobalInfo.serverPollInterval);

                    form.Show();
                    Application.DoEvents();

                    Assert.True(form.Visible);
                    Assert.True(GlobalInfo.debugForm.Visible);
                    Assert.Contains("START", GlobalInfo.debugForm.Controls.OfType<TextBox>().Single().Text);
                    // After the start the settings file holds debug-mode false, even though it was
                    // written as true.
                    Assert.Contains("<debug-mode>false</debug-mode>", File.ReadAllText(Device.SettingsFile));
                }
                finally
                {
                    // The statics are reset so later tests do not see a debug window.
                    GlobalInfo.debugMode = false;
                    GlobalInfo.debugForm.Dispose();
                    GlobalInfo.debugForm = null;
                }
            }
        }

        [Fact]
        public void WithoutDebugModeTheFormHides()
        {
            Device.WriteSettings("<debug-mode>false</debug-mode>");
            using (TestForm form = new TestForm())
            {
                form.Show();
                Application.DoEvents();

                Assert.False(GlobalInfo.debugMode);
                Assert.False(form.ShowInTaskbar);
                Assert.Null(GlobalInfo.debugForm);
            }
        }

        [Fact]
        public void AnExceptionOutOfTheStartAsksWhetherToRestart()
        {
            // abc is not a number, so reading the poll time throws during the start.
            Device.WriteSettings("<poll-time-min>abc</poll-time-min>");
            Device.ClearRecords();
            // Main is not public, so it is reached through reflection; Windows Forms needs the STA
            // apartment set before the thread starts.
            Thread main = new Thread(() => typeof(Form1).Assembly.GetType("TransportManager.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            main.SetApartmentState(ApartmentState.STA);
            main.Start();

            Form prompt = null;
            Device.WaitFor(() => (prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "ERROR")) != null, "the prompt");
            // The dialog belongs to Main's thread, so its result is set through Invoke, and No
            // lets Main end.
            prompt.Invoke(new Action(() => prompt.DialogResult = DialogResult.No));

            // The timeout on Join keeps a hung Main from stalling the test run.
            Assert.True(main.Join(10000));
            Assert.Contains(Device.Records(), r => r.StartsWith("ERROR: ") && r.EndsWith(": MAIN APP"));
        }

        [Fact]
        public void MissingOrUnreadableWirelessDNSIsCreatedWithTheDefaultServers()
        {
            string empty = Path.Combine(Device.Folder, "empty");
            Directory.CreateDirectory(empty);
            try
            {
                Directory.SetCurrentDirectory(empty);
                // With no file in the empty folder, InitializeDNS writes one with the default
                // servers.
                WirelessDNS.InitializeDNS();

                Assert.Contains("p00003.wireless.example", File.ReadAllText(Path.Combine(empty, @"c:\viper\Wireless\WirelessDNS.xml")));
                Assert.Equal("http://p00003.wireless.example/", WirelessDNS.siteList[(int)WirelessDNS.siteIndex.WIRELESS_REGISTRATION_SERVER].address);

                // a file that can't be parsed is made again in the same way
                File.WriteAllText(@"c:\viper\Wireless\WirelessDNS.xml", "not xml");
                // Setting siteList to null makes InitializeDNS read the file again.
                WirelessDNS.siteList = null;
                WirelessDNS.InitializeDNS();

                Assert.Equal("p00005.wireless.example", WirelessDNS.siteList[(int)WirelessDNS.siteIndex.WIRELESS_ICMP_STATUS].address);
            }
            finally
            {
                Directory.SetCurrentDirectory(Device.Folder);
                // Restores the folder and the server list that other tests use.
                WirelessDNS.InitializeDNS();
            }
        }
    }
}
