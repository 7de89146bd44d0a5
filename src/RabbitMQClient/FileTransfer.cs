/*
 * Manages file transfer through three bots: a sender, a listener and a status sender. Each bot is
 * built on its own background thread by a Start method and torn down by the matching Stop method.
 * Outgoing files move from the outbox into the active outbox folder and are queued on the sender
 * bot. When sent, they are recorded in history and deleted. Incoming files arrive at a temporary
 * path and are copied into the inbox. Every transfer event is reported through the status sender
 * bot and a STATUS message to the zulu window, so the status sender must be running before
 * transfers raise events. Feature must be set before any Start call, because the factories read it
 * at creation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;
using Slingshot.HighAvailabilityMessaging.Bots;
using Slingshot.HighAvailabilityMessaging.Bots.FileTransfer;
using Slingshot.HighAvailabilityMessaging.Utilities;
using System.Diagnostics;
using GalviVia;


namespace TransportManager.RabbitMQClient
{
    public sealed class FileTransfer
    {

        #region DFT Bots
        private FileStatusSenderBot fileStatusSender = null;
        private FileSenderBot fileSender = null;
        private FileListenerBot fileListener = null;
        #endregion
        #region DFT Configs
        /// <summary>
        /// Passed to the bot factories. Building them reads BotConfig.allConfiguration, which
        /// triggers BotConfig's static initialization first.
        /// </summary>
        private readonly FileStatusSenderBotConfig fileStatusSenderBotConfig = new FileStatusSenderBotConfig(BotConfig.allConfiguration);
        private readonly FileSenderBotConfig fileSenderBotConfig = new FileSenderBotConfig(BotConfig.allConfiguration);
        private readonly FileListenerBotConfig fileListenerBotConfig = new FileListenerBotConfig(BotConfig.allConfiguration);
        #endregion

        static TMLog log = TMLog.Logger;
        /// <summary>
        /// Created eagerly. The private constructor makes this the only instance, exposed through
        /// thisTransfer.
        /// </summary>
        private static readonly FileTransfer fileTransfer = new FileTransfer();
        /// <summary>
        /// Each thread field is non-null only while its initializer is running. The Start methods
        /// check it to avoid starting a second initializer, and the initializer resets it to null
        /// when done.
        /// </summary>
        private Thread createSenderThread = null;
        private Thread createListenerThread = null;
        private Thread createStatusSenderThread = null;
        private string replyTo = null;
        private FrameFeature featureFrame = null;
        /// <summary>
        /// Each flag becomes true only after its bot has started, and the matching Stop method
        /// clears it.
        /// </summary>
        private bool senderInitiated;
        private bool listenerInitiated;
        private bool statusSenderInitialized;
        /// <summary>
        /// STATUS is posted with 1 while a file is being handled and with 0 when it finishes or
        /// fails.
        /// </summary>
        static MessagingManager zulu = new MessagingManager(TargetApp.zulu);
        /// <summary>
        /// Guards senderInitiated and fileSender across InitializeDFTSender, CheckOutbox and
        /// StopSender.
        /// </summary>
        static object locker = new object();
        /// <summary>
        /// Public, so callers can redirect these folders. Received files are confined to
        /// inDirectory by IsInsideDirectory.
        /// </summary>
        public string inDirectory = GlobalInfo.LOCAL_INBOX;
        public string outDirectory = GlobalInfo.LOCAL_OUTBOX;
        public string activeInDirectory = GlobalInfo.LOCAL_INBOX_ACTIVE;
        public string activeOutDirectory = GlobalInfo.LOCAL_OUTBOX_ACTIVE;
        /// <summary>
        /// Feature
        /// </summary>
        public FrameFeature Feature
        {
            // Write-only. It is read only when a factory builds a bot, so setting it later does
            // not affect bots that already exist.
            set { featureFrame = value; }
        }

        public string ReplyTo
        {
            set { replyTo = value; }
        }

        public bool SenderInitialized
        {
            get { return senderInitiated; }
        }

        public bool ListenerInitialized
        {
            get { return listenerInitiated; }
        }

        public bool StatusSenderInitialized
        {
            get { return statusSenderInitialized; }
        }

        public enum TRANSFER_DIRECTION
        {
            UPLOAD,
            DOWNLOAD
        }

        private FileTransfer()
        {
            senderInitiated = false;
            listenerInitiated = false;
            statusSenderInitialized = false;
            featureFrame = null;
            replyTo = null;
            fileStatusSender = null;
            fileSender = null;
            fileListener = null;
            createSenderThread = null;
            createListenerThread = null;
        }

        /// <summary>
        /// Get thisTransfer instance
        /// </summary>
        public static FileTransfer thisTransfer
        {
            get { return fileTransfer; }
        }

        /// <summary>
        /// Event on part sent, post an message to DFT status sender to report progress
        /// </summary>
        private void OnPartSent(FileSenderBot sender, FrameFilePart part, string destination, List<int> deliveredOffset)
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            // Counts the parts in the file by rounding up. For example, a FileSize of 2,500,000
            // with a FilePartSize of 1,000,000 gives Ceiling(2.5) = 3 parts. A part size of zero
            // makes the decimal division throw DivideByZeroException.
            decimal parts = Math.Ceiling(Convert.ToDecimal(part.FileSize) / Convert.ToDecimal(BotConfig.fileSenderBotConfig.FilePartSize));
            // deliveredOffset.Count is the number of parts delivered so far. Continuing the
            // example, 2 of 3 parts gives Floor(66.67) = 66 percent.
            decimal percentage = Math.Floor(deliveredOffset.Count / parts * 100);
            string progressStatus = string.Format("Sending {0} to broker, {1} complete", part.FileName, percentage);
            FrameEventFilePartSent evt = new FrameEventFilePartSent(part.TransferId, part.FileName, destination, part.FileSize, fileSenderBotConfig.FilePartSize, progressStatus);

            // Needs fileStatusSender to have been created, which happens in
            // InitializeDFTStatusSender.
            fileStatusSender.SendFileStatus(evt);
            log.Write(MessageHeader.DEBUG, evt.ToString(), methodName);
            zulu.PostMsg((uint)EventMessage.STATUS, (IntPtr)1);
        }

        /// <summary>
        /// Event on part received, post an message to DFT status sender to report progress
        /// </summary>
        private void OnPartReceived(FileListenerBot sender, FrameFilePart part, string replyTo)
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            // The reply address comes from the listener's parameter, not from the replyTo field.
            FrameEventFilePartReceived evt = new FrameEventFilePartReceived(part.TransferId, part.FileName, replyTo, part.FileSize, fileSenderBotConfig.FilePartSize, "File Part Received");

            fileStatusSender.SendFileStatus(evt);
            log.Write(MessageHeader.DEBUG, evt.ToString(), methodName);
            zulu.PostMsg((uint)EventMessage.STATUS, (IntPtr)1);
        }

        /// <summary>
        /// Event on file sent, post an message to DFT status sender to report event
        /// </summary>
        private void OnFileSent(FileSenderBot sender, Guid transferId, string fileName, string destination, long fileSize)
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            String successMsg = string.Format("Sent file to broker. [File Name: {0}, Destination: {1}]", fileName, destination);
            // Points into the active outbox, because CheckOutbox moved the file there before
            // queuing it.
            string filePath = Path.Combine(activeOutDirectory, fileName);
            FrameEventFileSent evt = new FrameEventFileSent(transferId, fileName, destination, fileSize, successMsg);

            // The status event goes out before local cleanup, so a failing delete cannot suppress
            // it.
            fileStatusSender.SendFileStatus(evt);
            log.Write(MessageHeader.DEBUG, evt.ToString(), methodName);

            try
            {
                log.Write(MessageHeader.TRANSFER, "Name [" + fileName + "]", methodName);
                log.Write(MessageHeader.TRANSFER, "ID [" + transferId + "]", methodName);
                log.Write(MessageHeader.TRANSFER, "To [" + destination + "]", methodName);
                log.Write(MessageHeader.TRANSFER, "Size [" + fileSize + "]", methodName);
                // History is written before the delete, because AddFileToHistory reads the file's
                // extension and length.
                AddFileToHistory(filePath, fileName, TRANSFER_DIRECTION.UPLOAD);
                File.Delete(filePath);
                // Removes the per-file upload status marker from the cache folder, named after the
                // file with an .uploadStatus suffix, if one exists.
                string uploadStatusFile = string.Format(@"{0}\{1}.uploadStatus",GlobalInfo.LOCAL_MAILBOX_CACHE,fileName);
                if (File.Exists(uploadStatusFile))
                    File.Delete(uploadStatusFile);
            }
            catch (IOException e)
            {
                log.Write(MessageHeader.ERROR, e.Message, methodName);
            }
            finally
            {
                // Runs on success and after an IOException, so the window always sees STATUS 0 for
                // this file.
                zulu.PostMsg((uint)EventMessage.STATUS, (IntPtr)0);
            }
        }

        /// <summary>
        /// Event on file received, post an message to DFT status sender to report event
        /// </summary>
        private void OnFileReceived(FileListenerBot sender, Guid transferId, string fileName, string tempFilePath, string replyTo, long fileSize)
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            string filePath = Path.Combine(inDirectory, fileName);
            // Any name containing ".zip" is stored under a new random GUID name, so two packages
            // with the same name do not overwrite each other. History still records the name as
            // received.
            if (fileName.Contains(".zip"))
                filePath = Path.Combine(inDirectory, Guid.NewGuid().ToString()+".zip");
            // features.ini goes to a fixed path outside the inbox and skips the containment check.
            if (fileName == "features.ini")
                filePath = GlobalInfo.featuresIniFilePath;
            else if (!IsInsideDirectory(filePath, inDirectory))
            {
                // A name such as "..\x.txt" resolves outside the inbox. The method returns before
                // any status event, so no FileReceived event is reported for it.
                log.Write(MessageHeader.ERROR, "Received file name is outside the inbox [" + fileName + "]", methodName);
                zulu.PostMsg((uint)EventMessage.STATUS, (IntPtr)0);
                return;
            }
            FrameEventFileReceived evt = new FrameEventFileReceived(transferId, fileName, replyTo, fileSize, "File Received");

            fileStatusSender.SendFileStatus(evt);
            log.Write(MessageHeader.DEBUG, evt.ToString(), methodName);

            try
            {
                log.Write(MessageHeader.TRANSFER, "Name [" + fileName + "]", methodName);
                log.Write(MessageHeader.TRANSFER, "ID [" + transferId + "]", methodName);
                log.Write(MessageHeader.TRANSFER, "From [" + replyTo + "]", methodName);
                log.Write(MessageHeader.TRANSFER, "Size [" + fileSize + "]", methodName);
                log.Write(MessageHeader.TRANSFER, "Path [" + tempFilePath + "]", methodName);
                // Copies with overwrite and then deletes the temporary file, instead of moving it.
                // This replaces any existing file at the target.
                File.Copy(tempFilePath, filePath, true);
                File.Delete(tempFilePath);
                // Parsed only after the new file has been copied into place.
                if (fileName == "features.ini")
                    GlobalInfo.parseFeaturesIni();
                AddFileToHistory(filePath, fileName, TRANSFER_DIRECTION.DOWNLOAD);
                // Tells the other windows to refresh only after the file is in place and recorded
                // in history.
                MessagingManager.PostMsgToPM((uint)EventMessage.UPDATE_MAIN);
                zulu.PostMsg((uint)EventMessage.REFRESH_OUTBOX);
                zulu.PostMsg((uint)EventMessage.STATUS, (IntPtr)0);
            }
            catch (IOException e)
            {
                // After an IOException, the temporary file may still exist. No history entry is
                // added and no refresh is posted.
                log.Write(MessageHeader.ERROR, e.Message, methodName);
                zulu.PostMsg((uint)EventMessage.STATUS, (IntPtr)0);
            }
        }

        /// <summary>
        /// Return true if the path resolves to a location inside the given directory
        /// </summary>
        private static bool IsInsideDirectory(string path, string baseDirectory)
        {
            // Normalizes the base path. An empty value means the current directory. Trailing
            // separators are trimmed and then exactly one is added back, so "C:\inbox" becomes
            // "C:\inbox\" and cannot match "C:\inbox2\file".
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Compares full paths without regard to case. For example, "C:\inbox\..\evil" resolves
            // to "C:\evil" and fails. The base folder itself ("C:\inbox") also fails, because it
            // lacks the trailing separator.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Event on file listener bot had connected to broker
        /// </summary>
        private void OnListenerConnect(FileListenerBot sender)
        {
            log.Write(MessageHeader.STATUS, "File listener established connection with broker", "OnListenerConnect");
        }

        /// <summary>
        /// Event on file listener bot had disconnected from broker
        /// </summary>
        private void OnListenerDisconnect(FileListenerBot sender)
        {
            log.Write(MessageHeader.STATUS, "File listener disconnected from broker", "OnListenerDisconnect");
        }

        /// <summary>
        /// Event on file sender bot had connected to broker
        /// </summary>
        private void OnSenderConnect(FileSenderBot sender)
        {
            log.Write(MessageHeader.STATUS, "File sender established connection with broker", "OnSenderConnect");
        }

        /// <summary>
        /// Event on file sender bot had disconnected from broker
        /// </summary>
        private void OnSenderDisconnect(FileSenderBot sender)
        {
            log.Write(MessageHeader.STATUS, "File sender disconnected from broker", "OnSenderDisconnect");
        }


        /// <summary>
        /// Add incoming or outgoing file to file history
        /// </summary>
        private void AddFileToHistory(string filePath, string fileName, TRANSFER_DIRECTION direction)
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            FileInfo file = new FileInfo(filePath);
            // The debug copy happens before the status.txt check, so in debug mode even status
            // files are copied to the cache.
            if (GlobalInfo.debugMode)
                SaveFile(filePath);
            // Any path containing "status.txt" anywhere is left out of history.
            if (filePath.Contains("status.txt"))
                return;
            log.Write(MessageHeader.DEBUG, "Adding to history, name [" + file.Name + " (" + fileName + ")]", methodName);
            log.Write(MessageHeader.STATUS, "Adding to history, size [" + GetFileSize(filePath) + "]", methodName);
            
            //Desc: adding file to device history
            TransferHistoryXML.InitTxRecvHistoryFile();
            // Only .zip files, matched without regard to case, are added to history. The history
            // file is saved after each addition.
            if (file.Extension.ToLower() == ".zip")
            {
                string fileType = MailboxManager.GetPackageType(filePath);               
                // Direction is written as "upload" or "download".
                TransferHistoryXML.AddFileToList(fileName, GlobalInfo.GetLocalTime(), file.Length.ToString(), fileType, direction.ToString().ToLower());
                TransferHistoryXML.SaveTxRecvHistoryFile();
            }
        }


        /// <summary>
        /// Save incoming file to the cache folder for debug
        /// </summary>
        private void SaveFile(string filePath)
        {
            string copyPath = string.Format(@"{0}\{1}", GlobalInfo.LOCAL_MAILBOX_CACHE, Path.GetFileName(filePath));
            System.IO.File.Copy(filePath, copyPath, true);
        }


        /// <summary>
        /// Return formated file size in text
        /// </summary>
        private string GetFileSize(string filePath)
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
            // Float keeps fractions for the GB and MB formats. The KB branch uses integer division
            // on the long, so it truncates.
            float fileSize = fi.Length;
            string fileSizeString = string.Empty;

            // Each threshold uses strict greater-than. A file of exactly one KILOBYTE, or any
            // smaller file including an empty one, falls through to "1 KB".
            if (fi.Length > GlobalInfo.GIGABYTE)
                fileSizeString = string.Format("{0:F1} GB", fileSize / GlobalInfo.GIGABYTE);
            else if (fi.Length > GlobalInfo.MEGABYTE)
                fileSizeString = string.Format("{0:F1} MB", fileSize / GlobalInfo.MEGABYTE);
            else if (fi.Length > GlobalInfo.KILOBYTE)
                fileSizeString = string.Format("{0} KB", fi.Length / GlobalInfo.KILOBYTE);
            else
                fileSizeString = string.Format("1 KB");

            return fileSizeString;
        }


        /// <summary>
        /// Event on max connection attempts reached, service aborted
        /// </summary>
        private void MaxConnectionAttemptsReachedHandler(AutoConnection sender)
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.ERROR, "FileTransfer: Max attempt reached", methodName);
            log.Write(MessageHeader.ERROR, sender.ToString(), methodName);

            // Logs the failure and then throws, so the exception surfaces on the thread that
            // invokes this handler.
            throw new Exception("max connection reached for FileTransfer");
        }


        /// <summary>
        /// Start file transfer sender if DFT features is active
        /// </summary>
        public void StartSender()
        {
            // The call does nothing if the sender is already initialized, an initializer thread is
            // running, or the device is not wireless capable.
            if (!senderInitiated && createSenderThread == null && GlobalInfo.WirelessCapable())
            {
                createSenderThread = new Thread(InitializeDFTSender);
                createSenderThread.Start();
            }
        }


        /// <summary>
        /// Start file transfer listener if DFT features is active
        /// </summary>
        public void StartListener()
        {
            if (!listenerInitiated && createListenerThread == null && GlobalInfo.WirelessCapable())
            {
                createListenerThread = new Thread(InitializeDFTListener);
                createListenerThread.Start();
            }
        }


        /// <summary>
        /// Start file transfer status sender if DFT features is active
        /// </summary>
        public void StartStatusSender()
        {
            if (!statusSenderInitialized && createStatusSenderThread == null && GlobalInfo.WirelessCapable())
            {
                createStatusSenderThread = new Thread(InitializeDFTStatusSender);
                createStatusSenderThread.Start();
            }
        }


        /// <summary>
        /// Initialize DFT sender
        /// </summary>
        private void InitializeDFTSender()
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            log.Write(MessageHeader.STATUS, "Enter", methodName);
            log.Write(MessageHeader.STATUS, "create file sender service", methodName);
            //Create DFT sender bot and set event handler to catch outgoing file event
            fileSender = Slingshot.HighAvailabilityMessaging.Bots.FileSenderBotFactory.Create(fileSenderBotConfig, featureFrame, OnFileSent, GlobalInfo.settings.DeviceID, GlobalInfo.settings.EverestCode, MaxConnectionAttemptsReachedHandler);
            // Handlers are attached before StartSending, so no early event is missed.
            fileSender.OnFilePartSent += OnPartSent;
            fileSender.OnConnect += OnSenderConnect;
            fileSender.OnDisconnect += OnSenderDisconnect;
           
            //Start DFT sender bot
            log.Write(MessageHeader.STATUS, "start sender service", methodName);
            // The flag is set before ResumeTransfer and CheckOutbox because both return early
            // while it is false. Resume runs first, under CheckOutbox's lock, so files that
            // CheckOutbox moves into the active folder are never resumed as well as queued.
            fileSender.StartSending();
            lock (locker)
            {
                senderInitiated = true;
                ResumeTransfer();
            }
            // Runs after the lock block has ended. CheckOutbox takes the same lock itself.
            CheckOutbox();
            // Clearing the thread field lets a later StartSender, after StopSender, create a new
            // bot.
            createSenderThread = null;
            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        /// <summary>
        /// Initialize DFT listener
        /// </summary>
        private void InitializeDFTListener()
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            log.Write(MessageHeader.STATUS, "Enter", methodName);
            log.Write(MessageHeader.STATUS, "create file listener service", methodName);
            //Create DFT listener bot and set event handler to catch incoming file event
            fileListener = Slingshot.HighAvailabilityMessaging.Bots.FileListenerBotFactory.Create(fileListenerBotConfig, featureFrame, OnFileReceived, GlobalInfo.settings.DeviceID, GlobalInfo.settings.EverestCode, MaxConnectionAttemptsReachedHandler);
            fileListener.OnFilePartReceived += OnPartReceived;
            fileListener.OnConnect += OnListenerConnect;
            fileListener.OnDisconnect += OnListenerDisconnect;

            //Start DFT listener bot
            log.Write(MessageHeader.STATUS, "start listening service", methodName);
            fileListener.StartListening();
            // Unlike the sender, the listener's flag and reference are changed without the lock.
            listenerInitiated = true;
            createListenerThread = null;
            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        /// <summary>
        /// Initialize DFT status sender, bot used to notify broker on file tx/rx event
        /// </summary>
        private void InitializeDFTStatusSender()
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            log.Write(MessageHeader.STATUS, "Enter", methodName);
            log.Write(MessageHeader.STATUS, "create status sender service", methodName);
            //Create DFT status sender bot
            fileStatusSender = FileStatusSenderBotFactory.Create(fileStatusSenderBotConfig, featureFrame, GlobalInfo.settings.DeviceID, GlobalInfo.settings.EverestCode, MaxConnectionAttemptsReachedHandler);

            //Start DFT status sender bot
            log.Write(MessageHeader.STATUS, "start status sender service", methodName);
            fileStatusSender.StartSending();
            statusSenderInitialized = true;
            createStatusSenderThread = null;
            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        /// <summary>
        /// Resume files in sender local storage, continue the transfer if it was not completed before
        /// </summary>
        private void ResumeTransfer()
        {
            String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            log.Write(MessageHeader.STATUS, "Enter", methodName);

            if (fileSender == null || !senderInitiated)
            {
                log.Write(MessageHeader.STATUS, "File sender is not initiate, file transfer cannot continue", methodName);
                return;
            }

            // These files were moved into the active folder by CheckOutbox earlier but were not
            // reported as sent. The bot resumes each one rather than queuing it again.
            string[] packages = Directory.GetFiles(activeOutDirectory);

            foreach (string package in packages)
            {
				zulu.PostMsg((uint)EventMessage.STATUS, (IntPtr)1);
                log.Write(MessageHeader.STATUS, "Resume sending, name [" + Path.GetFileName(package) + "]", methodName);
                log.Write(MessageHeader.STATUS, "Resume sending, size [" + GetFileSize(package) + "]", methodName);
                fileSender.ResumeSend(package);
            }

            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        /// <summary>
        /// Stop sender bot service
        /// </summary>
        public void StopSender()
        {
            // Stops the bot outside the lock. Only the flag and the reference change under it.
            if (fileSender != null)
                fileSender.StopSending();
            // Clearing the flag and the reference lets the matching Start method build a new bot;
            // the lock keeps them from changing while CheckOutbox queues files.
            lock (locker)
            {
                senderInitiated = false;
                fileSender = null;
            }
        }

        /// <summary>
        /// Stop listener bot service
        /// </summary>
        public void StopListener()
        {
            if (fileListener != null)
                fileListener.StopListening();
            // Clearing both lets StartListener build a new listener.
            listenerInitiated = false;
            fileListener = null;
        }

        /// <summary>
        /// Stop status sender bot service
        /// </summary>
        public void StopStatusSender()
        {
            if (fileStatusSender != null)
                fileStatusSender.StopSending();
            // Clearing both lets StartStatusSender build a new status sender. Any transfer event
            // raised after this point finds no status sender.
            statusSenderInitialized = false;
            fileStatusSender = null;
        }

        /// <summary>
        /// Check all file in outbox and send them out if possible.
        /// Move sent files to active directory.
        /// </summary>
        public void CheckOutbox()
        {
            // The whole scan runs under the lock, so StopSender cannot null fileSender partway
            // through the loop.
            lock (locker)
            {
                String methodName = new StackTrace().GetFrame(0).GetMethod().Name;

                log.Write(MessageHeader.STATUS, "Enter", methodName);

                if (fileSender == null || !senderInitiated)
                {
                    log.Write(MessageHeader.STATUS, "File sender is not initiate, file transfer cannot continue", methodName);
                    return;
                }

                string[] packages = Directory.GetFiles(outDirectory);

                foreach (string package in packages)
                {
                    zulu.PostMsg((uint)EventMessage.STATUS, (IntPtr)1);
                    log.Write(MessageHeader.STATUS, "Sending file, name [" + Path.GetFileName(package) + "]", methodName);
                    log.Write(MessageHeader.STATUS, "Sending file, size [" + GetFileSize(package) + "]", methodName);

                    string activeFile = Path.Combine(activeOutDirectory, Path.GetFileName(package));

                    try
                    {
                        // Replaces a stale file of the same name in the active folder before the
                        // move.
                        if (File.Exists(activeFile))
                            File.Delete(activeFile);
                        File.Move(package, activeFile);
                    }
                    catch (IOException e)
                    {
                        log.Write(MessageHeader.ERROR, e.Message, methodName);
                        log.Write(MessageHeader.ERROR, "file path [" + Path.GetFileName(package) + "]", methodName);
                        // A file whose move fails stays in the outbox and is picked up again on
                        // the next CheckOutbox.
                        continue;
                    }

                    // A file is queued only after its move succeeds. The bot therefore reads every
                    // file from the active folder, which ResumeTransfer scans again on the next
                    // start.
                    fileSender.QueueFileForSend(activeFile);
                }

                log.Write(MessageHeader.STATUS, "Exit", methodName);
            }
        }
    }
}
