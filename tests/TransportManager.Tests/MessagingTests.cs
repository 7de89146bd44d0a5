/*
 * Drives a registered device's form by posting messages and feature frames, then checks the frames
 * the device sends and the global flags it sets. Each test wraps the device in a using block, so
 * its teardown runs even when an assertion fails. The checks sit right after the posts with no
 * wait, so they rely on each post being handled by the time it returns.
 */
using System.Linq;
using GalviVia;
using TransportManager.RabbitMQClient;
using WindowsMessages;
using Xunit;

namespace TransportManager.Tests
{
    /// <summary>
    /// Services, feature frames from the server and job events, through the bots
    /// Form1 starts.
    /// </summary>
    public class MessagingTests
    {
        [Fact]
        public void JobFeatureStartsJobEventsThatCarryTheJobGuid()
        {
            using (RegisteredDevice device = new RegisteredDevice())
            {
                // Feature frames set EventGlobal switches, and the Job switch decides whether job
                // messages produce FrameEventJob frames at all.
                device.Feature("Job", true);
                Assert.True(EventGlobal.JobEnabled);

                device.Form.Post(WM.JOB_START_FCA_TM);
                device.Form.Post(WM.JOB_PAUSE_FCA_TM);
                device.Form.Post(WM.JOB_RESUME_FCA_TM);
                device.Form.Post(WM.JOB_END_FCA_TM);

                var jobs = device.Sent("FrameEventJob");
                Assert.Equal(new[] { "JobStart", "JobPause", "JobResume", "JobStop" }, jobs.Select(j => j["EventType"]));
                // All four events must carry one job ID that is not empty, the one created at
                // JobStart.
                Assert.NotEqual(System.Guid.Empty.ToString(), jobs[0]["JobId"]);
                Assert.All(jobs, j => Assert.Equal(jobs[0]["JobId"], j["JobId"]));

                // With Job switched off, a further start must add no frame, so the count stays at
                // the four sent above.
                device.Feature("Job", false);
                device.Form.Post(WM.JOB_START_FCA_TM);
                Assert.False(EventGlobal.JobEnabled);
                Assert.Equal(4, device.Sent("FrameEventJob").Count);
            }
        }

        [Fact]
        public void SyncStartAndStopSendPowerOnAndOff()
        {
            using (RegisteredDevice device = new RegisteredDevice())
            {
                device.Form.Post(WM.SYNC_START_FCA_TM);
                device.Form.Post(WM.SYNC_STOP_FCA_TM);

                Assert.Equal(new[] { "PowerOn", "PowerOff" }, device.Sent("FrameEvent*").Select(f => f["EventType"]));
            }
        }

        [Fact]
        public void WebBrowserAndVNCFramesSetTheSharedStatusBit()
        {
            using (RegisteredDevice device = new RegisteredDevice())
            {
                device.Feature("WebBrowser", true);
                Assert.True(EventGlobal.WebBrowserEnabled);
                Assert.True(GlobalInfo.slingshotActivated);
                // Enabling WebBrowser leaves bit 0x80 of the status clear; turning VNC off below
                // is what sets it.
                Assert.Equal(0, GlobalInfo.flags.GetStatus() & 0x80);

                device.Feature("VNC", false);
                Assert.False(EventGlobal.VNCEnabled);
                Assert.Equal(0x80, GlobalInfo.flags.GetStatus() & 0x80);
            }
        }
    }
}
