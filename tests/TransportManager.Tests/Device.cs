using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using log4net.Appender;
using TransportManager.RabbitMQClient;
using WindowsMessages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TransportManager.Tests
{
    /// <summary>
    /// The device folder every test runs in, laid out as start.sh lays it out, with the servers at
    /// 127.0.0.1.
    /// </summary>
    static class Device
    {
        public const string SettingsFile = @"c:\viper\Wireless\settings.xml";
        /// <summary>
        /// A new GUID per run, so separate runs do not share files.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "tm-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A random port from 20000 to 39999, written below as the first WirelessDNS address.
        /// </summary>
        public static readonly int RegistrationPort = new Random().Next(20000, 40000);

        /// <summary>
        /// The c:\viper and c:/viper names below are created under the current directory on this
        /// Unix setup, so the current directory is set to Folder first.
        /// </summary>
        static Device()
        {
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
            TMLog.Logger.Write(MessageHeader.TEST, Folder, "Device");
            // Both MailBox and Mailbox are created because the tests use both spellings and a
            // case-sensitive file system keeps them apart.
            foreach (string folder in new string[] { @"c:\viper\MailBox\Outbox", @"c:\viper\MailBox\Inbox", @"c:\viper\Mailbox\Outbox\Active", @"c:\viper\Mailbox\Inbox\Active", @"c:\viper\Mailbox\Cache" })
                Directory.CreateDirectory(folder);
            Directory.CreateDirectory("c:/viper/Wireless");
            File.WriteAllText("c:/viper/Wireless/PackageUtility.exe", "#!/bin/sh\nexec mono \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageUtility.exe") + "\" \"$@\"\n");
            // chmod gets the slash path. File.Copy, which does not overwrite, would throw if the
            // backslash name were the same file.
            Process.Start("chmod", "+x c:/viper/Wireless/PackageUtility.exe").WaitForExit();
            File.Copy("c:/viper/Wireless/PackageUtility.exe", @"c:\viper\Wireless\PackageUtility.exe");
            string[] addresses = { "http://127.0.0.1:" + RegistrationPort, "127.0.0.1", "http://127.0.0.1/", "127.0.0.1", "127.0.0.1" };
            File.WriteAllText(@"c:\viper\Wireless\WirelessDNS.xml", "<WirelessDNSNames>" + string.Concat(addresses.Select(a =>
                "<site><name>site</name><address>" + a + "</address><status>T</status></site>")) + "</WirelessDNSNames>");
        }

        public static void WriteSettings(string settings)
        {
            // Makes the relative SettingsFile land in Folder, whatever directory a test left
            // current.
            Directory.SetCurrentDirectory(Folder);
            File.WriteAllText(SettingsFile, "<settings>" + settings + "</settings>");
        }

        /// <summary>
        /// Registers the device in the broker folder, as the registration server does.
        /// </summary>
        public static string Register(string deviceID)
        {
            string password = Guid.NewGuid().ToString("N");
            foreach (string folder in new string[] { "features", "webpages", "files", "sent", "uploads" })
                Directory.CreateDirectory(Path.Combine(Folder, "broker", deviceID, folder));
            File.WriteAllText(Path.Combine(Folder, "broker", deviceID, "password"), password);
            return password;
        }

        /// <summary>
        /// Leaves a frame of key=value lines in one of the device's broker folders.
        /// </summary>
        public static void Drop(string deviceID, string folder, params string[] lines)
        {
            string path = Path.Combine(Folder, "broker", deviceID, folder, Guid.NewGuid().ToString("N"));
            // Written under a .tmp name and then renamed, so a .frame file only appears once all
            // its lines are in it.
            File.WriteAllLines(path + ".tmp", lines);
            File.Move(path + ".tmp", path + ".frame");
        }

        /// <summary>
        /// The frames the device sent, oldest first, each as its key=value pairs.
        /// </summary>
        public static List<Dictionary<string, string>> Sent(string deviceID, string frameType)
        {
            string sent = Path.Combine(Folder, "broker", deviceID, "sent");
            // Frame.Write names files time-counter-TypeName.frame, so the pattern picks one frame
            // type and an ordinal sort puts the oldest first. Lines without '=' are skipped, and
            // each key ends at the first '='.
            return Directory.GetFiles(sent, "*-" + frameType + ".frame").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => File.ReadAllLines(f).Where(l => l.Contains("=")).ToDictionary(l => l.Split('=')[0], l => l.Substring(l.IndexOf('=') + 1)))
                .ToList();
        }

        public static string[] Records()
        {
            // Expects exactly one appender, a MemoryAppender; otherwise Single or the cast throws.
            MemoryAppender records = (MemoryAppender)log4net.LogManager.GetRepository().GetAppenders().Single();
            return records.GetEvents().Select(e => e.RenderedMessage).ToArray();
        }

        public static void ClearRecords()
        {
            ((MemoryAppender)log4net.LogManager.GetRepository().GetAppenders().Single()).Clear();
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // Up to 100 polls 100 ms apart, about ten seconds, then one last check that fails the
            // test and names what was awaited.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition(), "waited for " + what);
        }

        public static void WaitForRecord(string record)
        {
            WaitFor(() => Records().Any(r => r.Contains(record)), record);
        }
    }

    /// <summary>
    /// The zulu stand-in running, so the program posts to it, with what it receives read from this
    /// process's standard output, where the stand-in's libraries print it.
    /// </summary>
    class Zulu : IDisposable
    {
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int open(string path, int flags, int mode);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int fflush(IntPtr stream);

        private readonly Process process;
        private readonly string output = Path.GetTempFileName();
        private readonly int savedOutput;

        public Zulu()
        {
            // Started before the output swap, so zulu keeps the original standard output.
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zulu"));
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            process = Process.Start(start);
            // Flushes all C stdio buffers so that earlier output does not land in the capture
            // file.
            fflush(IntPtr.Zero);
            savedOutput = dup(1);
            // The mode 644 is read as octal, 420 in decimal: owner read-write, others read.
            int file = open(output, 0x241, Convert.ToInt32("644", 8));
            dup2(file, 1);
            close(file);
        }

        public string[] Received
        {
            get
            {
                // After a flush, keeps only lines beginning 'zulu <- ' and cuts those eight
                // characters, so 'zulu <- abc' gives 'abc'.
                fflush(IntPtr.Zero);
                using (StreamReader reader = new StreamReader(new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd().Split('\n').Where(l => l.StartsWith("zulu <- ")).Select(l => l.Substring(8)).ToArray();
            }
        }

        public void Dispose()
        {
            fflush(IntPtr.Zero);
            dup2(savedOutput, 1);
            close(savedOutput);
            process.Kill();
        }
    }

    /// <summary>
    /// Form1 as the program builds it, with the window messages zulu posts handed to WndProc.
    /// </summary>
    class TestForm : Form1
    {
        public void Post(WM message, int wParam = 0, int lParam = 0)
        {
            Post((int)message, wParam, lParam);
        }

        public void Post(int message, int wParam, int lParam)
        {
            // Uses a zero window handle; WndProc handles the message at once on the calling
            // thread, with no message queue.
            Message m = Message.Create(IntPtr.Zero, message, (IntPtr)wParam, (IntPtr)lParam);
            WndProc(ref m);
        }

        /// <summary>
        /// Mono fails on X events left for a disposed form, so they are handled first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Application.DoEvents();
            base.Dispose(disposing);
            Application.DoEvents();
        }
    }

    /// <summary>
    /// A device registered in the broker folder and its Form1; disposing stops every bot.
    /// </summary>
    class RegisteredDevice : IDisposable
    {
        /// <summary>
        /// 'T' plus eight hex digits, for example T1a2b3c4d, which names this device's own broker
        /// folder.
        /// </summary>
        public readonly string ID = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly TestForm Form;

        public RegisteredDevice(string settings = "")
        {
            Device.ClearRecords();
            // everest-code carries the broker password that Register returns; any extra settings
            // go inside the same root.
            Device.WriteSettings("<device-id>" + ID + "</device-id><everest-code>" + Device.Register(ID) + "</everest-code><privateIpAddr>127.0.0.1</privateIpAddr>" + settings);
            Form = new TestForm();
        }

        /// <summary>
        /// Sends a feature frame from the server and waits until its handler is done.
        /// </summary>
        public void Feature(string featureType, bool active, string role = "WirelessListenSender")
        {
            Device.ClearRecords();
            // For example, Feature("DFT", true) drops FeatureType=DFT, Active=True,
            // FeatureRoleType=WirelessListenSender, DeviceName set to the ID, and
            // QueueName=server.
            Device.Drop(ID, "features", "FeatureType=" + featureType, "Active=" + active, "FeatureRoleType=" + role, "DeviceName=" + ID, "QueueName=server");
            // A bool concatenates as True or False, so this waits for 'Active - True' or 'Active -
            // False'.
            Device.WaitForRecord("Active - " + active);
            // For Tank this second wait passes at once; other features need a record starting
            // 'STATUS: Exit: On'.
            Device.WaitFor(() => Device.Records().Count(r => r.StartsWith("STATUS: Exit: On")) > 0 || featureType == "Tank", featureType + " handled");
        }

        public List<Dictionary<string, string>> Sent(string frameType)
        {
            return Device.Sent(ID, frameType);
        }

        public void Dispose()
        {
            Form.StopSlingshotBots();
            // EventGlobal is static, so its features and RTDR flag are reset here before the next
            // test.
            EventGlobal.DisableAllFeatures();
            EventGlobal.RTDREnabled = false;
            Form.Dispose();
        }
    }
}
