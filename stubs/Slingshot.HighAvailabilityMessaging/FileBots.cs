// Stand-in for the maker's messaging library: file transfer bots over the broker folder.
using System;
using System.Collections.Generic;
using System.IO;
using Slingshot.HighAvailabilityMessaging.Bots.FileTransfer;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;
using Slingshot.HighAvailabilityMessaging.Utilities;

namespace Slingshot.HighAvailabilityMessaging.Bots
{
    /// <summary>
    /// Copies each queued file to the device's uploads/ folder in FilePartSize parts on its own
    /// thread.
    /// </summary>
    public class FileSenderBot : AutoConnection
    {
        public delegate void OnFileSentDelegate(FileSenderBot sender, Guid transferId, string fileName, string destination, long fileSize);
        public delegate void OnFilePartSentDelegate(FileSenderBot sender, FrameFilePart part, string destination, List<int> deliveredOffset);
        public delegate void OnConnectionDelegate(FileSenderBot sender);

        public event OnFilePartSentDelegate OnFilePartSent;
        public event OnConnectionDelegate OnConnect;
        public event OnConnectionDelegate OnDisconnect;

        private readonly OnFileSentDelegate onFileSent;
        private readonly Queue<KeyValuePair<string, bool>> queue = new Queue<KeyValuePair<string, bool>>();

        internal FileSenderBot(FileSenderBotConfig config, FrameFeature feature, OnFileSentDelegate onFileSent, string deviceID, string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
            : base(config, feature, deviceID, password, onMaxAttempts)
        {
            this.onFileSent = onFileSent;
        }

        public void StartSending() { Connect(); }
        public void StopSending() { Disconnect(); }

        public void QueueFileForSend(string filePath)
        {
            lock (queue) queue.Enqueue(new KeyValuePair<string, bool>(filePath, false));
        }

        /// <summary>
        /// Sends the file again from the last whole part already in uploads/.
        /// </summary>
        public void ResumeSend(string filePath)
        {
            lock (queue) queue.Enqueue(new KeyValuePair<string, bool>(filePath, true));
        }

        protected override void OnConnected()
        {
            if (OnConnect != null) OnConnect(this);
        }

        protected override void OnDisconnected()
        {
            if (OnDisconnect != null) OnDisconnect(this);
        }

        protected override void Poll()
        {
            while (true)
            {
                KeyValuePair<string, bool> next;
                lock (queue)
                {
                    if (queue.Count == 0) return;
                    next = queue.Dequeue();
                }
                SendFile(next.Key, next.Value);
            }
        }

        private void SendFile(string filePath, bool resume)
        {
            string fileName = Path.GetFileName(filePath);
            string uploads = Path.Combine(DeviceFolder, "uploads");
            string target = Path.Combine(uploads, fileName);
            Directory.CreateDirectory(uploads);

            Guid transferId = Guid.NewGuid();
            List<int> delivered = new List<int>();
            long fileSize = new FileInfo(filePath).Length;
            long offset = resume && File.Exists(target) ? Math.Min(new FileInfo(target).Length, fileSize) : 0;
            offset -= offset % config.FilePartSize;
            for (long done = 0; done < offset; done += config.FilePartSize)
                delivered.Add((int)done);

            using (FileStream source = File.OpenRead(filePath))
            using (FileStream destination = new FileStream(target, FileMode.OpenOrCreate))
            {
                destination.SetLength(offset);
                destination.Seek(offset, SeekOrigin.Begin);
                source.Seek(offset, SeekOrigin.Begin);
                byte[] buffer = new byte[config.FilePartSize];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destination.Write(buffer, 0, read);
                    destination.Flush();
                    FrameFilePart part = new FrameFilePart();
                    part.TransferId = transferId;
                    part.FileName = fileName;
                    part.FileSize = fileSize;
                    part.Offset = offset;
                    part.Length = read;
                    delivered.Add((int)offset);
                    offset += read;
                    if (OnFilePartSent != null) OnFilePartSent(this, part, Route, delivered);
                }
            }
            if (onFileSent != null) onFileSent(this, transferId, fileName, Route, fileSize);
        }
    }

    public static class FileSenderBotFactory
    {
        public static FileSenderBot Create(FileSenderBotConfig config, FrameFeature feature, FileSenderBot.OnFileSentDelegate onFileSent, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            return new FileSenderBot(config, feature, onFileSent, deviceID, password, onMaxAttempts);
        }
    }

    /// <summary>
    /// Takes each file the server leaves in files/, moves it to a temp path and reports its parts,
    /// then the file.
    /// </summary>
    public class FileListenerBot : AutoConnection
    {
        public delegate void OnFileReceivedDelegate(FileListenerBot sender, Guid transferId, string fileName, string tempFilePath, string replyTo, long fileSize);
        public delegate void OnFilePartReceivedDelegate(FileListenerBot sender, FrameFilePart part, string replyTo);
        public delegate void OnConnectionDelegate(FileListenerBot sender);

        public event OnFilePartReceivedDelegate OnFilePartReceived;
        public event OnConnectionDelegate OnConnect;
        public event OnConnectionDelegate OnDisconnect;

        private readonly OnFileReceivedDelegate onFileReceived;

        internal FileListenerBot(FileListenerBotConfig config, FrameFeature feature, OnFileReceivedDelegate onFileReceived, string deviceID, string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
            : base(config, feature, deviceID, password, onMaxAttempts)
        {
            this.onFileReceived = onFileReceived;
        }

        public void StartListening() { Connect(); }
        public void StopListening() { Disconnect(); }

        protected override void OnConnected()
        {
            if (OnConnect != null) OnConnect(this);
        }

        protected override void OnDisconnected()
        {
            if (OnDisconnect != null) OnDisconnect(this);
        }

        protected override void Poll()
        {
            foreach (string path in Incoming("files"))
            {
                string fileName = Path.GetFileName(path);
                string tempFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                File.Move(path, tempFilePath);
                long fileSize = new FileInfo(tempFilePath).Length;
                Guid transferId = Guid.NewGuid();
                for (long offset = 0; offset < fileSize; offset += config.FilePartSize)
                {
                    FrameFilePart part = new FrameFilePart();
                    part.TransferId = transferId;
                    part.FileName = fileName;
                    part.FileSize = fileSize;
                    part.Offset = offset;
                    part.Length = (int)Math.Min(config.FilePartSize, fileSize - offset);
                    if (OnFilePartReceived != null) OnFilePartReceived(this, part, Route);
                }
                onFileReceived(this, transferId, fileName, tempFilePath, Route, fileSize);
            }
        }
    }

    public static class FileListenerBotFactory
    {
        public static FileListenerBot Create(FileListenerBotConfig config, FrameFeature feature, FileListenerBot.OnFileReceivedDelegate onFileReceived, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            return new FileListenerBot(config, feature, onFileReceived, deviceID, password, onMaxAttempts);
        }
    }

    /// <summary>
    /// Writes each file status frame it is handed into sent/.
    /// </summary>
    public class FileStatusSenderBot : AutoConnection
    {
        internal FileStatusSenderBot(FileStatusSenderBotConfig config, FrameFeature feature, string deviceID, string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
            : base(config, feature, deviceID, password, onMaxAttempts)
        {
        }

        public void StartSending() { Connect(); }
        public void StopSending() { Disconnect(); }

        public void SendFileStatus(FrameEvent status)
        {
            Send(status);
        }
    }

    public static class FileStatusSenderBotFactory
    {
        public static FileStatusSenderBot Create(FileStatusSenderBotConfig config, FrameFeature feature, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            return new FileStatusSenderBot(config, feature, deviceID, password, onMaxAttempts);
        }
    }
}
