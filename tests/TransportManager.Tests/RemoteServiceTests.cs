/*
 * Starts and stops the remote service on a registered device that has a WinVNC script, which
 * appends each call's arguments to winvnc.txt. Each test checks those recorded calls, the status
 * bits and zulu's postings. Calls reads winvnc.txt back, one line per call. The close test clicks
 * the form's close button and reads the saved settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GalviVia;
using WindowsMessages;
using Xunit;

namespace TransportManager.Tests
{
    /// <summary>
    /// The remote service (VNC), its status for zulu, and closing.
    /// </summary>
    public class RemoteServiceTests
    {
        /// <summary>
        /// A WinVNC that records its arguments in winvnc.txt, where RemoteService looks for it
        /// (File.Exists) and where Mono's Process.Start runs it.
        /// </summary>
        static void InstallWinVNC()
        {
            // Relative paths below, winvnc.txt among them, then resolve in the device folder.
            Directory.SetCurrentDirectory(Device.Folder);
            Directory.CreateDirectory("/Program Files/UltraVNC");
            File.WriteAllText("/Program Files/UltraVNC/WinVNC.exe", "#!/bin/sh\necho \"$*\" >> winvnc.txt\n");
            Process.Start("chmod", "+x \"/Program Files/UltraVNC/WinVNC.exe\"").WaitForExit();
            // File.Copy throws when its target exists, so the copy left by an earlier test is
            // removed first.
            File.Delete(@"C:\Program Files\UltraVNC\WinVNC.exe");
            File.Copy("/Program Files/UltraVNC/WinVNC.exe", @"C:\Program Files\UltraVNC\WinVNC.exe");
            // The script appends, so old calls are deleted and each test starts with none.
            File.Delete("winvnc.txt");
        }

        static string[] Calls()
        {
            return File.Exists("winvnc.txt") ? File.ReadAllLines("winvnc.txt") : new string[0];
        }

        [Fact]
        public void TheRemoteServiceRunsWinVNCWithTheSessionFromFeaturesIni()
        {
            InstallWinVNC();
            File.WriteAllText(GlobalInfo.featuresIniFilePath, "repeaterIP=127.0.0.1\nserverPort=5500\nsessionID=ABCD-EF-GH\n");
            using (RegisteredDevice device = new RegisteredDevice())
            using (Zulu zulu = new Zulu())
            {
                device.Form.Post(WM.START_REMOTE_SERVICE_FCA_TM);
                // The arguments are the second recorded call, and the first hyphen of ABCD-EF-GH
                // is dropped.
                Assert.Equal("-id:ABCDEF-GH -autoreconnect -connect 127.0.0.1::5500 -run", Calls()[1]);
                // A running service sets 0x20 and leaves 0x08 clear.
                Assert.Equal(0x20, GlobalInfo.flags.GetStatus() & 0x28);
                Assert.Contains("44553 0 0", zulu.Received);
                device.Form.Post(WM.IS_REMOTE_SERVICE_ACTIVE_FCA_TM);
                Assert.Equal("44551 " + GlobalInfo.flags.GetStatus() + " 0", zulu.Received.Last());

                // KeepAliveTick is private, so it is called through reflection instead of waiting
                // for its timer.
                object remoteService = typeof(Form1).GetField("myRemoteService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device.Form);
                remoteService.GetType().GetMethod("KeepAliveTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(remoteService, new object[] { null, EventArgs.Empty });
                Assert.Contains("44555 0 0", zulu.Received);

                // Registering again stops the service, which records a -kill call and clears bits
                // 0x10 and 0x20.
                device.Form.Post(WM.REGISTER_NOW_FCA_TM);
                Assert.Equal("-kill", Calls()[2]);
                Assert.Equal(0, GlobalInfo.flags.GetStatus() & 0x30);
                Assert.Contains("44554 0 0", zulu.Received);
            }
        }

        [Fact]
        public void AnUnsafeSessionIDIsRefused()
        {
            InstallWinVNC();
            // With a quote in the session ID, WinVNC is never run with it, and only the two -kill
            // calls are recorded.
            File.WriteAllText(GlobalInfo.featuresIniFilePath, "repeaterIP=127.0.0.1\nserverPort=5500\nsessionID=AB\"CD\n");
            using (RegisteredDevice device = new RegisteredDevice())
            {
                device.Form.Post(WM.START_REMOTE_SERVICE_FCA_TM);
                device.Form.Post(WM.STOP_REMOTE_SERVICE_FCA_TM);

                Assert.Equal(new[] { "-kill", "-kill" }, Calls());
                Assert.Equal(0, GlobalInfo.flags.GetStatus() & 0x38);
            }
            // Removed so later tests do not read this session.
            File.Delete(GlobalInfo.featuresIniFilePath);
        }

        [Fact]
        public void CloseSavesTheSettings()
        {
            Device.WriteSettings("<debug-mode>false</debug-mode>");
            using (TestForm form = new TestForm())
            {
                // Shown because PerformClick only clicks a button that can be selected.
                form.Show();
                GlobalInfo.settings.ModemID = "closing";
                ((Button)form.Controls["btnClose"]).PerformClick();

                Assert.True(form.IsDisposed);
                Assert.Contains("<modem-id>closing</modem-id>", File.ReadAllText(Device.SettingsFile));
            }
        }
    }
}
