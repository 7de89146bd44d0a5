/*
 * Posts zulu's messages to a registered device's form and checks what comes back on the Zulu
 * helper's Received list, the frames the device sends and the globals. Copydata is fed by writing
 * a file named for the posted lParam before posting message 74. Private timer handlers are invoked
 * through reflection, so no test waits for a timer. Polygon parsing is checked under a culture
 * that writes decimal commas.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GalviVia;
using TransportManager.RabbitMQClient;
using WindowsMessages;
using Xunit;

namespace TransportManager.Tests
{
    /// <summary>
    /// What zulu's messages do, and what zulu receives.
    /// </summary>
    public class ZuluTests
    {
        [Fact]
        public void RegistrationStatusAndSignalRequestsReportStateToZulu()
        {
            using (RegisteredDevice device = new RegisteredDevice())
            using (Zulu zulu = new Zulu())
            {
                device.Form.Post(WM.REG_STATUS_FCA_TM);
                device.Form.Post(WM.SIGNAL_STRENGTH_START_FCA_TM);

                Assert.Contains((int)WM.REG_1_TM_FCA + " 0 0", zulu.Received);
                // No modem answers here, so the reading is -130, the same value that out-of-bounds
                // readings get.
                Assert.Contains("44552 -130 0", zulu.Received);
                Assert.Contains("44551 " + GlobalInfo.flags.GetStatus() + " 0", zulu.Received);
                Assert.True(GlobalInfo.pollSignalStrength);

                device.Form.Post(WM.SIGNAL_STRENGTH_STOP_FCA_TM);
                Assert.False(GlobalInfo.pollSignalStrength);
            }
        }

        [Fact]
        public void WebPagesFromTheServerAndTheURLButtonsReachZulu()
        {
            using (RegisteredDevice device = new RegisteredDevice())
            using (Zulu zulu = new Zulu())
            {
                device.Feature("WebPage", true);
                // The record's fields reach zulu as the tag, the data and the polygon.
                Device.Drop(device.ID, "webpages", "EventType=WEB_URL", "Priority=High", "URL=http://127.0.0.1/page");
                Device.WaitFor(() => zulu.Received.Contains("copydata [74] tag=WEB_URL data=http://127.0.0.1/page polygon=High"), "web page");

                // PerformClick needs the form shown before the buttons will click.
                device.Form.Show();
                device.Form.Controls["textBoxJobURL"].Text = "http://127.0.0.1/job";
                ((Button)device.Form.Controls["btnTestJob"]).PerformClick();
                device.Form.Controls["textBoxWebURL"].Text = "http://127.0.0.1/web";
                device.Form.Controls["textBoxWebPriority"].Text = "Low";
                ((Button)device.Form.Controls["btnTestWeb"]).PerformClick();

                // The job button has no priority box, and its URL goes out as High.
                Assert.Contains("copydata [74] tag=JOB_URL data=http://127.0.0.1/job polygon=High", zulu.Received);
                Assert.Contains("copydata [74] tag=WEB_URL data=http://127.0.0.1/web polygon=Low", zulu.Received);
            }
        }

        [Fact]
        public void PolygonDataFromZuluIsSentAsAPolygonFrame()
        {
            using (RegisteredDevice device = new RegisteredDevice())
            {
                device.Feature("PolygonData", true);
                device.Form.Post(WM.JOB_START_FCA_TM);
                // The file name ends in 7, the lParam posted below.
                File.WriteAllLines("zulu-copydata-7.txt", new[] { "POLYGON_DATA", "field", "vertices[0].x=1.5,vertices[0].y=2.5,vertices[1].x=3,vertices[1].y=4,vertices[2].x=5,vertices[2].y=6,vertices[3].x=7,vertices[3].y=8,targetRate=10,actualRate=9.5,cog=180,sog=4.2,altitude=250,productNumber=3,polygonID=99" });

                // a device whose culture writes a decimal comma still reads the dots zulu sends
                CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    device.Form.Post(74, 0, 7);
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                }

                var polygon = device.Sent("FramePolygonData").Single();
                Assert.Equal("1.5 2.5", polygon["Point0"]);
                Assert.Equal("7 8", polygon["Point3"]);
                // Four vertices give five points, with Point4 repeating Point0 to close the shape.
                Assert.Equal("1.5 2.5", polygon["Point4"]);
                Assert.Equal("9.5", polygon["ActualRate"]);
                Assert.Equal("10", polygon["TargetRate"]);
                Assert.Equal("180", polygon["Cog"]);
                Assert.Equal("4.2", polygon["Sog"]);
                Assert.Equal("250", polygon["Altitude"]);
                Assert.Equal("3", polygon["ProductNumber"]);
                // PolygonID is expected to be 1, not the 99 in the data.
                Assert.Equal("1", polygon["PolygonID"]);
            }
        }

        [Fact]
        public void AMalformedNumberDropsThePolygonReport()
        {
            using (RegisteredDevice device = new RegisteredDevice())
            {
                device.Feature("PolygonData", true);
                // cog=north is not a number, so this whole report is dropped.
                Polygon.ParsePolygonData("vertices[0].x=1,cog=north,polygonID=4");
                // Entries without exactly one = are skipped, and the missing y of vertex 0 becomes
                // 0; Single shows that only this report made a frame.
                Polygon.ParsePolygonData("vertices[0].x=1,badentry,a=b=c");

                Assert.Equal("1 0", device.Sent("FramePolygonData").Single()["Point0"]);
            }
        }

        [Fact]
        public void PollPeriodAndTheSyncTimer()
        {
            using (RegisteredDevice device = new RegisteredDevice())
            using (Zulu zulu = new Zulu())
            {
                // Thirty minutes becomes 30 × 60 × 1000 = 1800000 ms, for both the poll interval
                // and syncClock.
                device.Form.Post(WM.POLL_PERIOD_FCA_TM, 30);
                // The tick is what posts the outbox check that zulu receives.
                typeof(Form1).GetMethod("SyncronizationTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(device.Form, new object[] { null, EventArgs.Empty });

                Assert.Equal(30 * 60 * 1000, GlobalInfo.serverPollInterval);
                Assert.Equal(30 * 60 * 1000, ((Timer)typeof(Form1).GetField("syncClock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device.Form)).Interval);
                Assert.Contains((int)WM.CHECK_FOR_OUTBOX_TM_FCA + " 0 0", zulu.Received);
            }
        }
    }
}
