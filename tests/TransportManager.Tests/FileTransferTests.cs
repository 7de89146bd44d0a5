/*
 * xUnit tests of file transfer. The two transfer tests empty the mailbox, turn on DFTStatus and
 * wait for its status sender before turning on DFT. They then pass zip packages through the Outbox
 * or the broker files folder and check the bytes that arrive, the status frames sent and the
 * transfer history XML. Two more tests work TransferHistoryXML and KeyValueFile directly on files
 * in Device.Folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using GalviVia;
using PeltaDex.Core.ProgramServices;
using TransportManager.RabbitMQClient;
using WindowsMessages;
using Xunit;

namespace TransportManager.Tests
{
    /// <summary>
    /// Files to and from the server, their status frames and the transfer history.
    /// </summary>
    public class FileTransferTests
    {
        /// <summary>
        /// Active is spelled Mailbox and the others MailBox, as Device creates them; on a
        /// case-sensitive system Active is not inside Outbox.
        /// </summary>
        const string Outbox = @"c:\viper\MailBox\Outbox", Active = @"c:\viper\Mailbox\Outbox\Active", Inbox = @"c:\viper\MailBox\Inbox";

        public FileTransferTests()
        {
            // xUnit builds an instance per test, so each test starts in Device.Folder; touching
            // Device here also runs its setup on first use.
            Directory.SetCurrentDirectory(Device.Folder);
        }

        /// <summary>
        /// A package: a zip holding the manifest, if any, and size random bytes.
        /// </summary>
        static byte[] Package(string manifest, int size)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    if (manifest != null)
                        using (StreamWriter writer = new StreamWriter(zip.CreateEntry("manifest.txt").Open()))
                            writer.Write(manifest);
                    byte[] bytes = new byte[size];
                    // Seeded with size, so equal sizes give the same bytes.
                    new Random(size).NextBytes(bytes);
                    // Stored uncompressed, so a package is a little larger than size: 150000 gives
                    // over 150000 bytes.
                    using (Stream data = zip.CreateEntry("data.bin", CompressionLevel.NoCompression).Open())
                        data.Write(bytes, 0, size);
                }
                // Read after the archive is disposed, since only then is its central directory
                // written.
                return stream.ToArray();
            }
        }

        static void EmptyMailbox()
        {
            foreach (string file in new[] { Outbox, Active, Inbox }.SelectMany(Directory.GetFiles))
                File.Delete(file);
        }

        [Fact]
        public void OutboxFilesAreUploadedInPartsRecordedAndDeleted()
        {
            EmptyMailbox();
            byte[] left = Package("PackageType=Left", 10), job = Package("PackageType=Prescription", 150000);
            // A package already sitting in Active before the device starts; enabling DFT must take
            // it out.
            File.WriteAllBytes(Path.Combine(Active, "left.zip"), left);
            using (RegisteredDevice device = new RegisteredDevice())
            {
                device.Feature("DFTStatus", true);
                Device.WaitFor(() => FileTransfer.thisTransfer.StatusSenderInitialized, "status sender");
                device.Feature("DFT", true);
                Device.WaitFor(() => !File.Exists(Path.Combine(Active, "left.zip")), "left.zip resumed");

                File.WriteAllBytes(Path.Combine(Outbox, "job.zip"), job);
                // Starts the transfer of job.zip; the upload itself is awaited on the next line.
                device.Form.Post(WM.TRANSFER_NOW_FCA_TM);
                Device.WaitFor(() => !File.Exists(Path.Combine(Outbox, "job.zip")) && !File.Exists(Path.Combine(Active, "job.zip")), "job.zip sent");

                Assert.Equal(job, File.ReadAllBytes(Path.Combine(Device.Folder, "broker", device.ID, "uploads", "job.zip")));
                // The fifth word of each part status is a percentage. Three parts give 1/3, 2/3
                // and 3/3 with the fractions dropped: 33, 66 and 100.
                Assert.Equal(new[] { "33", "66", "100" }, device.Sent("FrameEventFilePartSent").Where(f => f["FileName"] == "job.zip").Select(f => f["Status"].Split(' ')[4]));
                Assert.Equal("job.zip", device.Sent("FrameEventFileSent").Last()["FileName"]);
                string history = File.ReadAllText(GlobalInfo.xmlFileTransferHistoryFilePath);
                Assert.Contains("<name>job.zip</name>", history);
                // job.zip was sent after left.zip yet comes first, so the history lists the newest
                // entries first.
                Assert.True(history.IndexOf("<fileType>Prescription</fileType>") < history.IndexOf("<fileType>Left</fileType>"));
                Assert.Contains("<fileSize>" + job.Length + "</fileSize>", history);

                // the manifest read for the type stays deleted, so a package without one is unknown
                GC.Collect();
                GC.WaitForPendingFinalizers();
                File.WriteAllBytes("plain.zip", Package(null, 10));
                Assert.Equal("unknown", MailboxManager.GetPackageType("plain.zip"));
            }
        }

        [Fact]
        public void ReceivedFilesLandInTheInboxAndFeaturesIniIsApplied()
        {
            EmptyMailbox();
            byte[] map = Package(null, 100);
            using (RegisteredDevice device = new RegisteredDevice())
            {
                device.Feature("DFTStatus", true);
                Device.WaitFor(() => FileTransfer.thisTransfer.StatusSenderInitialized, "status sender");
                // In the receiver role, files put in the broker files folder are expected to
                // arrive in the Inbox.
                device.Feature("DFT", true, "WirelessListenReceiver");

                string files = Path.Combine(Device.Folder, "broker", device.ID, "files");
                File.WriteAllBytes(Path.Combine(files, "map.zip"), map);
                // Needs exactly one file, so anything left in the Inbox would stall this wait.
                Device.WaitFor(() => Directory.GetFiles(Inbox).Length == 1, "map.zip received");
                // features.ini is waited on through serverPort, and the Inbox is later still
                // expected to hold one file.
                File.WriteAllText(Path.Combine(files, "features.ini"), "repeaterIP=127.0.0.9\nserverPort=5901\nsessionID=AB-CD\n");
                Device.WaitFor(() => GlobalInfo.serverPort == "5901", "features.ini applied");

                string received = Directory.GetFiles(Inbox).Single();
                Assert.Equal(map, File.ReadAllBytes(received));
                Guid name;
                // The received file's name, less any extension, is a GUID.
                Assert.True(Guid.TryParse(Path.GetFileNameWithoutExtension(received), out name));
                Assert.Equal("127.0.0.9", GlobalInfo.repeaterIP);
                Assert.Equal("AB-CD", GlobalInfo.settings.RemoteServiceCode);
                Assert.Equal(new[] { "map.zip", "features.ini" }, device.Sent("FrameEventFileReceived").Select(f => f["FileName"]));
                // Carriage returns are dropped so either line ending passes; the date follows the
                // name on the next line, indented four spaces.
                Assert.Contains("<name>map.zip</name>\n    <date>", File.ReadAllText(GlobalInfo.xmlFileTransferHistoryFilePath).Replace("\r", ""));
                Assert.Contains("<fileType>unknown</fileType>", File.ReadAllText(GlobalInfo.xmlFileTransferHistoryFilePath));
                // Removed so that no later test finds this features.ini.
                File.Delete(GlobalInfo.featuresIniFilePath);
            }
        }

        [Fact]
        public void HistoryKeepsTheNewest25AndReadsBackWhatItSaved()
        {
            TransferHistoryXML.InitTxRecvHistoryFile();
            // Adds 26 entries, the last one with an empty date.
            for (int i = 1; i <= 26; i++)
                TransferHistoryXML.AddFileToList("file" + i + ".zip", i == 26 ? "" : "date" + i, i.ToString(), "type" + i, "upload");
            TransferHistoryXML.SaveTxRecvHistoryFile();

            // The private static fileList is set to null before a new TransferHistoryXML reads the
            // list.
            typeof(TransferHistoryXML).GetField("fileList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            TransferedFile[] files = new TransferHistoryXML().GetFileList();

            // Of 26 added, 25 remain, newest first: file26 at index 0 down to file2 at index 24,
            // so file1 is dropped. The empty date reads back as empty.
            Assert.Equal(25, files.Length);
            Assert.Equal("file26.zip", files[0].fileName);
            Assert.Equal("", files[0].date);
            Assert.Equal("type26", files[0].fileType);
            Assert.Equal("file2.zip", files[24].fileName);
            Assert.Equal("date2", files[24].date);
        }

        [Fact]
        public void KeyValueFileLineRules()
        {
            // Traced: spaces around the key and value are trimmed, and a key may start with a
            // digit. An indented line, a line starting with #, and a line with two '=' are not
            // read.
            File.WriteAllLines("values.txt", new[] { "PackageType = Prescription ", " Indented=1", "#Comment=1", "Two=a=b", "9Lives=yes" });
            KeyValueFile values = new KeyValueFile("values.txt");

            Assert.Equal("Prescription", values.GetString("PackageType", "unknown"));
            Assert.Equal("yes", values.GetString("9Lives", null));
            Assert.Null(values.GetString("Indented", null));
            Assert.Null(values.GetString("#Comment", null));
            Assert.Null(values.GetString("Two", null));
            // A missing key gives the default that was passed.
            Assert.Equal("unknown", values.GetString("Missing", "unknown"));
        }
    }
}
