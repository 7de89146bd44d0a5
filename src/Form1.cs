/*
 * A hidden Windows Forms window serves as the message endpoint between this process and the zulu
 * application. The constructor loads settings into the shared GlobalInfo statics and starts a sync
 * timer whose ticks post an outbox-check message. WndProc maps custom window messages onto
 * registration, remote-service, modem-polling, messaging-bot and job-event actions.
 * GetRegistration runs under a static lock: it clears features and bots, requests registration,
 * and then either saves the returned credentials and restarts the bots or clears them.
 * StartSlingshotBots and StopSlingshotBots start and stop the singleton event objects in a fixed
 * order.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;


using WindowsMessages;
using GalviVia;

using TransportManager.RabbitMQClient;

namespace TransportManager
{
    public class Form1 : Form
    {
        /// <summary>
        /// Standard Win32 end-of-session query; WndProc kills the process as soon as it arrives.
        /// </summary>
        public static int WM_QUERYENDSESSION = 0x0011;

        /// <summary>
        /// Message id 74 carries polygon data. The whole Message is handed to
        /// EventGlobal.GetEverestMessage, and the message still passes through the switch and
        /// base.WndProc afterwards.
        /// </summary>
        private const int WM_POLYGON_DATA = 74;

        private TMLog log = TMLog.Logger;

        /// <summary>
        /// Drives modem signal-strength polling through StartUpdate and StopUpdate, and reports
        /// link status through UpdateViperCommStatus.
        /// </summary>
        private CommStatusManager myConnection;

        /// <summary>
        /// Stopped at the end of construction and before a message-driven registration; it starts
        /// only on START_REMOTE_SERVICE_FCA_TM.
        /// </summary>
        private RemoteService myRemoteService;

        /// <summary>
        /// Static, so GetRegistration runs one call at a time across every Form1 instance and
        /// thread; a nested call on the same thread re-enters because C# lock is reentrant.
        /// </summary>
        private static Object locker = new Object();

        /// <summary>
        /// Every registration, outbox and status notification to the zulu application goes out
        /// through PostMsg on this instance.
        /// </summary>
        private MessagingManager zulu = new MessagingManager(TargetApp.zulu);

        /// <summary>
        /// Owns syncClock, so Dispose releases the timer along with the container.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Timer syncClock;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.TextBox txtDisplay;
        private System.Windows.Forms.Button btnStartServices;
        private System.Windows.Forms.Button btnStopServices;
        private System.Windows.Forms.Button btnTestJob;
        private System.Windows.Forms.Button btnTestWeb;
        private System.Windows.Forms.TextBox textBoxJobURL;
        private System.Windows.Forms.TextBox textBoxWebURL;
        private System.Windows.Forms.TextBox textBoxWebPriority;

        /// <summary>
        /// The order matters: InitializeComponent creates syncClock before SetupTimer uses it, and
        /// the GlobalInfo objects must exist before SetupTimer and CheckRegistration read settings,
        /// flags and features.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            GlobalInfo.settings = new SettingsXML();
            GlobalInfo.flags = new Status();
            GlobalInfo.features = new Features();

            WirelessDNS.InitializeDNS();

            SetupTimer();
           
            

            myConnection = new CommStatusManager();
            myRemoteService = new RemoteService();

            // Any DebugMode text containing "true" turns debug mode on, and null leaves it off.
            // Form1_Load later saves "false" over this setting after it has been read here, so
            // this run keeps the mode chosen now.
            if (GlobalInfo.settings.DebugMode != null)
            {
                if (GlobalInfo.settings.DebugMode.Contains("true")) GlobalInfo.debugMode = true;
            }

            // CheckRegistration returns true only when GlobalInfo.WirelessCapable() is true, so
            // the feature event starts at launch only in that case.
            if (CheckRegistration())FeaturesEvent.thisFeatureEvent.Start();

            myRemoteService.StopRemoteService(); // prevent remote service from running upon start
        }

        /// <summary>
        /// Missing poll settings default to "5". With PollTime "5", the server interval is 5 ×
        /// MS_PER_MINUTE. Convert.ToInt32 throws on non-numeric text, and a result below 1 makes
        /// the Timer.Interval setter throw. signalPollInterval is only stored in GlobalInfo here;
        /// this form's timer uses the server interval.
        /// </summary>
        public void SetupTimer()
        {
            if (GlobalInfo.settings.PollTime == null) GlobalInfo.settings.PollTime = "5";
            if (GlobalInfo.settings.SignalStrengthPoll == null) GlobalInfo.settings.SignalStrengthPoll = "5";

            // syncronization timer for checking for outbox files and registration status
            GlobalInfo.serverPollInterval = Convert.ToInt32(GlobalInfo.settings.PollTime) * GlobalInfo.MS_PER_MINUTE; // 5 minutes

            // polling timer for building and sending signal strength messages
            GlobalInfo.signalPollInterval = Convert.ToInt32(GlobalInfo.settings.SignalStrengthPoll) * GlobalInfo.MS_PER_SECOND; // 5 seconds

            // This replaces the 300000 set in InitializeComponent. Each tick calls
            // SyncronizationTick.
            syncClock.Interval = GlobalInfo.serverPollInterval;
            syncClock.Start();
        }

        /// <summary>
        /// The result is four values joined with underscores, each with its dots removed. For
        /// example, the lines "viper.system.majorversion=2" and "viper.system.minorversion=1.0"
        /// yield "2_10__". A key that is never found leaves its slot empty. A missing or unopenable
        /// file gives string.Empty.
        /// </summary>
        public string GetViperVersion()
        {
            string line = string.Empty;
            string viperGroup = string.Empty;
            string majorVersion = string.Empty;
            string minorVersion = string.Empty;
            string buildVersion = string.Empty;

            if (!File.Exists(GlobalInfo.zuluIniPath)) return string.Empty;

            StreamReader sr;
            // Opening can still fail after the existence check; any exception here yields an empty
            // string instead of propagating.
            try{
                sr = new StreamReader(GlobalInfo.zuluIniPath);
            }
            catch{
                return string.Empty;
            }
            
            // Each key is matched with Contains, so a later line holding the same text overwrites
            // an earlier value. A matching line without '=' has no split[1] and throws;
            // the file is closed either way.
            using (sr)
            {
                while ((line = sr.ReadLine()) != null)
                {
                    string[] split = line.Split(new char[] { '=' });

                    // Only this first key is tested against the text before '='; the later keys
                    // are tested against the whole line.
                    if (split[0].Contains("viper.system.majorversion"))
                    {
                        viperGroup = split[1].Replace(".", "");
                    }
                    else if (line.Contains("viper.system.minorversion"))
                    {
                        majorVersion = split[1].Replace(".", "");
                    }
                    else if (line.Contains("viper.system.maintversion"))
                    {
                        minorVersion = split[1].Replace(".", "");


                    }
                    else if (line.Contains("viper.system.buildversion"))
                    {
                        buildVersion = split[1].Replace(".", "");
                    }
                }
            }

            line = String.Format("{0}_{1}_{2}_{3}", viperGroup, majorVersion, minorVersion, buildVersion);

            return line;
        }

        /// <summary>
        /// The return value depends only on WirelessCapable(). When capable, the device is marked
        /// registered and REG_1 is posted, and the SLINGSHOT flag is set true. If also activated,
        /// the flag is set back to false, MODEM_REG_2 is posted and the features are sent. When not
        /// capable, the flag is set true and false is returned.
        /// </summary>
        public bool CheckRegistration()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            bool valid = true;

            if (GlobalInfo.WirelessCapable())
            {
                GlobalInfo.slingshotRegistered = true;

                log.Write(MessageHeader.STATUS, "Message to Viper: is registered", methodName);
                GlobalInfo.flags.SetStatus(true, (int)Status.Flag.SLINGSHOT);
                zulu.PostMsg((uint)WM.REG_1_TM_FCA);

                if (GlobalInfo.slingshotActivated)
                {
                    log.Write(MessageHeader.STATUS, "Message to Viper: is activated", methodName);
                    GlobalInfo.flags.SetStatus(false, (int)Status.Flag.SLINGSHOT);
                    zulu.PostMsg((uint)WM.MODEM_REG_2_TM_FCA);

                    GlobalInfo.features.SendFeatures();
                }
            }                        
            else
            {
                GlobalInfo.flags.SetStatus(true, (int)Status.Flag.SLINGSHOT);
                log.Write(MessageHeader.STATUS, "Message to Viper: no registration info", methodName);
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Bots are stopped and features disabled before the registered, activated and feature
        /// state is cleared. The server request therefore runs with nothing sending on the old
        /// credentials. slingshotActivated stays false on either outcome.
        /// </summary>
        public void GetRegistration()
        {
            lock (locker)
            {
            string methodName = MethodBase.GetCurrentMethod().Name;
            log.Write(MessageHeader.STATUS, "Enter", methodName);

            // REG_TRY with 1 here and with 0 at the end brackets the attempt, so the zulu
            // application can tell a registration is in progress.
            zulu.PostMsg((uint)WM.REG_TRY_TM_FCA, (IntPtr)1);
            
            StopSlingshotBots();
            EventGlobal.DisableAllFeatures();
            
            GlobalInfo.slingshotRegistered = false;
            GlobalInfo.slingshotActivated = false;
            GlobalInfo.features.ClearFeatures();


            // The request uses the saved DeviceID, which is empty if an earlier failed attempt
            // cleared it.
            RegistrationManager.DeviceRegistrator regEvent = new RegistrationManager.DeviceRegistrator();
            if (regEvent.RequestRegistration(GlobalInfo.settings.DeviceID))
            {
                log.Write(MessageHeader.STATUS, "registration request complete", methodName);

                GlobalInfo.slingshotRegistered = true;
                

                // These values are saved before StartSlingshotBots runs because JobEvent.Start
                // reads DeviceID and EverestCode from settings when it creates its bot.
                GlobalInfo.settings.DeviceID = regEvent.DeviceID;
                GlobalInfo.settings.RegistrationID = regEvent.RegCode;
                GlobalInfo.settings.EverestCode = regEvent.BrokerPass;
                GlobalInfo.settings.SaveSettings();


                zulu.PostMsg((uint)WM.REG_1_TM_FCA);

                GlobalInfo.flags.SetStatus(true, (int)Status.Flag.SLINGSHOT);
                zulu.PostMsg((uint)WM.CHECK_FOR_OUTBOX_TM_FCA);
 
                StartSlingshotBots();
            }
            else
            {
                // On failure the stored credentials are wiped and persisted, and the bots stay
                // stopped until a later registration succeeds.
                log.Write(MessageHeader.ERROR, "registration request failed", methodName);
                GlobalInfo.settings.DeviceID = string.Empty;
                GlobalInfo.settings.RegistrationID = string.Empty;
                GlobalInfo.settings.EverestCode = string.Empty;
                GlobalInfo.settings.SaveSettings();
                zulu.PostMsg((uint)WM.REG_FAIL_TM_FCA);
                GlobalInfo.flags.SetStatus(true, (int)Status.Flag.NO_TMV_REQ);
            }

            zulu.PostMsg((uint)WM.REG_TRY_TM_FCA, (IntPtr)0);

            log.Write(MessageHeader.STATUS, "Exit", methodName);
            }// lock locker
        }

        /// <summary>
        /// Runs on the UI thread for every window message. Except for the two paths that kill the
        /// process, each message reaches base.WndProc at the end, whether or not a case handled it.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            // Kill ends the process at once, so no settings are saved, no bots are stopped and
            // base.WndProc is never reached.
            if (m.Msg == WM_QUERYENDSESSION)
            {
                log.Write(MessageHeader.MESSAGE, "windows is shutting down, force TM to close [" + m.Msg.ToString() + "]", methodName);
                Process.GetCurrentProcess().Kill();
            }

            // POLYGON TEST
            else if (m.Msg == WM_POLYGON_DATA)
            {
                // This branch does not return, so the message still goes through the switch and
                // base.WndProc.
                log.Write(MessageHeader.TEST, "received polygon data [" + m.Msg.ToString() + "]", methodName);
                EventGlobal.GetEverestMessage(m);
            }

            switch (m.Msg)
            {
                case (int)WM.START_REMOTE_SERVICE_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "start remote service [" + m.Msg.ToString() + "]", methodName);
                    myRemoteService.StartRemoteService();
                    break;

                case (int)WM.STOP_REMOTE_SERVICE_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "stop remote service [" + m.Msg.ToString() + "]", methodName);
                    myRemoteService.StopRemoteService();
                    break;

                case (int)WM.WM_WINDOWS_SHUTDOWN:
                    log.Write(MessageHeader.MESSAGE, "initiate windows shutdown [" + m.Msg.ToString() + "]", methodName);
                    // "/s /t 0" requests an immediate system shutdown, and the process then kills
                    // itself without any teardown.
                    Process.Start("shutdown", "/s /t 0");
                    Process.GetCurrentProcess().Kill();
                    break;

                case (int)WM.TRANSFER_NOW_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "transfer files now [" + m.Msg.ToString() + "]", methodName);
                    // The outbox is checked only when the device is wireless capable; otherwise
                    // the message is only logged.
                    if (GlobalInfo.WirelessCapable()) FileTransfer.thisTransfer.CheckOutbox();
                    break;

                case (int)WM.REGISTER_NOW_FCA_TM:
                    // suspend the server sync timer when registering with the server
                    syncClock.Stop();
                    if (myRemoteService.IsRemoteServiceActive()) myRemoteService.StopRemoteService(); // prevent remote service and registration from happening at the same time
                    log.Write(MessageHeader.MESSAGE, "register field computer [" + m.Msg.ToString() + "]", methodName);
                    
                    // This runs synchronously, so the message loop and the stopped timer wait
                    // until the registration request returns.
                    GetRegistration();

                    // restart sync timer after registration
                    syncClock.Start();
                    break;

                case (int)WM.REG_STATUS_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "registration status request [" + m.Msg.ToString() + "]", methodName);
                    // Re-posts the registration messages from CheckRegistration and then refreshes
                    // the comm status.
                    CheckRegistration();
                    myConnection.UpdateViperCommStatus();
                    break;

                case (int)WM.POLL_PERIOD_FCA_TM:
                    // WParam is taken as minutes, e.g. 30 gives 1800000 ms, and the running sync
                    // timer takes the new period.
                    GlobalInfo.serverPollInterval = (int)m.WParam * GlobalInfo.MS_PER_MINUTE; // ex 30 minutes
                    // A WParam of 0 gives an interval of 0, which the Timer.Interval setter
                    // rejects.
                    syncClock.Interval = GlobalInfo.serverPollInterval;
                    break;

                case (int)WM.SYNC_START_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "Zulu starting [" + m.Msg.ToString() + "]", methodName);

                    // StartSlingshotBots does nothing but log when the device isn't wireless
                    // capable; the sync timer starts either way.
                    StartSlingshotBots();

                    syncClock.Start();

                    break;

                case (int)WM.SIGNAL_STRENGTH_START_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "start modem communication [" + m.Msg.ToString() + "]", methodName);
                    // Registration status is reported even in debug mode; only modem polling is
                    // skipped there.
                    CheckRegistration();
                    if (!GlobalInfo.debugMode)
                    {
                        GlobalInfo.pollSignalStrength = true;
                        myConnection.StartUpdate();
                    }
                    break;
                case (int)WM.SIGNAL_STRENGTH_STOP_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "stop modem communication [" + m.Msg.ToString() + "]", methodName);
                    if (!GlobalInfo.debugMode)
                    {
                        GlobalInfo.pollSignalStrength = false;
                        myConnection.StopUpdate();
                    }
                    break;

                // This is the same teardown as btnClose_Click, except that settings are not saved
                // and the form stays open.
                case (int)WM.SYNC_STOP_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "Zulu closing [" + m.Msg.ToString() + "]", methodName);

                    // stop the modem
                    WirelessModem.StopModem();

                    // suspend the server sync timer, this will stop the sync worker thread
                    syncClock.Stop();

                    // stop signal strength update, this will stop all modem management worker threads
                    myConnection.StopUpdate();

                    // send shutdown event, this will stop all RabbitMQ Send & Receive Threads
                    StopSlingshotBots();

                    break;

                case (int)WM.JOB_START_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "field computer job started [" + m.Msg.ToString() + "]", methodName);
                    // The polygon count is reset before the start event. SendEvent ignores every
                    // job message while JobEvent isn't started.
                    GlobalInfo.polygonCount = 0;
                    JobEvent.thisJobEvent.SendEvent(JobEvent.EventType.JOB_START);
                    break;
                case (int)WM.JOB_PAUSE_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "field computer job paused [" + m.Msg.ToString() + "]", methodName);
                    JobEvent.thisJobEvent.SendEvent(JobEvent.EventType.JOB_PAUSE);
                    break;

                case (int)WM.JOB_RESUME_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "field computer job resumed [" + m.Msg.ToString() + "]", methodName);
                    JobEvent.thisJobEvent.SendEvent(JobEvent.EventType.JOB_RESUME);
                    break;

                case (int)WM.JOB_END_FCA_TM:
                    log.Write(MessageHeader.MESSAGE, "field computer job ended [" + m.Msg.ToString() + "]", methodName);
                    JobEvent.thisJobEvent.SendEvent(JobEvent.EventType.JOB_END);
                    break;
                // The reply is the full status flag set sent by SendStatus; myRemoteService is not
                // queried here.
                case (int)WM.IS_REMOTE_SERVICE_ACTIVE_FCA_TM:
                    GlobalInfo.flags.SendStatus();
                    break;
                default:
                    // no-op
                    break;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Nothing starts unless the device is wireless capable. Power and feature events always
        /// start, and the file sender, listener and status sender, job, web and polygon events each
        /// start only when their EventGlobal flag is set.
        /// </summary>
        public void StartSlingshotBots()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            log.Write(MessageHeader.DEBUG, "Enter", methodName);
            if (GlobalInfo.WirelessCapable())
            {
                // start power event
                log.Write(MessageHeader.DEBUG, "start power event", methodName);
                PowerEvent.thisPowerEvent.Start();

                log.Write(MessageHeader.DEBUG, "start feature event", methodName);
                FeaturesEvent.thisFeatureEvent.Start();

                if (EventGlobal.DFTSenderEnabled)
                {
                    log.Write(MessageHeader.DEBUG, "start file sender event", methodName);
                    FileTransfer.thisTransfer.StartSender();
                }

                if (EventGlobal.DFTListenerEnabled)
                {
                    log.Write(MessageHeader.DEBUG, "start file listener event", methodName);
                    FileTransfer.thisTransfer.StartListener();
                }

                if (EventGlobal.DFTStatusEnabled)
                {
                    log.Write(MessageHeader.DEBUG, "start file status event", methodName);
                    FileTransfer.thisTransfer.StartStatusSender();
                }

                if (EventGlobal.JobEnabled)
                {
                    log.Write(MessageHeader.DEBUG, "start job event", methodName);
                    JobEvent.thisJobEvent.Start();
                }

                if (EventGlobal.WebPageEnabled)
                {
                    log.Write(MessageHeader.DEBUG, "start web event", methodName);
                    WebEvent.thisWebEvent.Start();
                }

                if (EventGlobal.RTDREnabled)
                {
                    log.Write(MessageHeader.DEBUG, "start polygon event", methodName);
                    PolygonEvent.thisPolygonEvent.Start();
                }
            }

            log.Write(MessageHeader.DEBUG, "Exit", methodName);
        }


        /// <summary>
        /// All eight stops run unconditionally, whatever the enable flags or capability, so this
        /// can follow a partial start. JobEvent.Stop, for one, checks for a null bot first.
        /// </summary>
        public void StopSlingshotBots()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            log.Write(MessageHeader.DEBUG, "Enter", methodName);

            log.Write(MessageHeader.DEBUG, "stop power event", methodName);
            PowerEvent.thisPowerEvent.Stop();

            log.Write(MessageHeader.DEBUG, "stop job event", methodName);
            JobEvent.thisJobEvent.Stop();

            log.Write(MessageHeader.DEBUG, "stop web event", methodName);
            WebEvent.thisWebEvent.Stop();

            log.Write(MessageHeader.DEBUG, "stop file sender event", methodName);
            FileTransfer.thisTransfer.StopSender();

            log.Write(MessageHeader.DEBUG, "stop file listener event", methodName);
            FileTransfer.thisTransfer.StopListener();

            log.Write(MessageHeader.DEBUG, "stop file status event", methodName);
            FileTransfer.thisTransfer.StopStatusSender();

            log.Write(MessageHeader.DEBUG, "stop feature event", methodName);
            FeaturesEvent.thisFeatureEvent.Stop();

            log.Write(MessageHeader.DEBUG, "stop polygon event", methodName);
            PolygonEvent.thisPolygonEvent.Stop();

            log.Write(MessageHeader.DEBUG, "Exit", methodName);
        }

        /// <summary>
        /// Each tick only asks the zulu application to check its outbox, and only when wireless
        /// capable. No transfer happens in this method.
        /// </summary>
        private void SyncronizationTick(object sender, EventArgs e)
        {
            if (GlobalInfo.WirelessCapable())
            {
                zulu.PostMsg((uint)WM.CHECK_FOR_OUTBOX_TM_FCA);                   
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // stop the modem
            WirelessModem.StopModem(); 

            // suspend the server sync timer, this will stop the sync worker thread
            syncClock.Stop();

            // stop signal strength update, this will stop all modem management worker threads
            myConnection.StopUpdate();

            // send shutdown event, this will stop all RabbitMQ Send & Receive Threads
            StopSlingshotBots();

            // save settings before close
            GlobalInfo.settings.SaveSettings();

            Close();
        }

        /// <summary>
        /// Unlike REGISTER_NOW_FCA_TM, this path leaves the sync timer running and does not stop
        /// the remote service.
        /// </summary>
        private void btnRegister_Click(object sender, EventArgs e)
        {
            GetRegistration();
        }

        private void btnStartServices_Click(object sender, EventArgs e)
        {
            StartSlingshotBots();
        }

        private void btnStopServices_Click(object sender, EventArgs e)
        {
            StopSlingshotBots();
        }

        /// <summary>
        /// The priority is fixed at "High". Empty text still passes the null check and is sent.
        /// </summary>
        private void btnTestURL_Click(object sender, EventArgs e)
        {
            string url = textBoxJobURL.Text;
            if (url != null) EventGlobal.SendEverestMessage(WebEvent.EventType.JOB_URL.ToString(), url, "High");
        }

        /// <summary>
        /// The priority text is sent as typed, with no validation.
        /// </summary>
        private void btnTestWeb_Click(object sender, EventArgs e)
        {
            string url = textBoxWebURL.Text;
            string pri = textBoxWebPriority.Text;

            if (url != null) EventGlobal.SendEverestMessage(WebEvent.EventType.WEB_URL.ToString(), url, pri);
        }

        /// <summary>
        /// Outside debug mode the form is hidden; in debug mode Form2 opens instead. On every load,
        /// the listed settings are then reset to empty or "false" and saved, and viperVersion is
        /// read once from the ini file.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            if (!GlobalInfo.debugMode)
            {
                // ShowInTaskbar goes first: under Mono, recreating the window of a form already
                // minimized inside Load never returns.
                this.ShowInTaskbar = false;
                this.WindowState = FormWindowState.Minimized;
                this.Visible = false;
            }
            else
            {
                GlobalInfo.debugForm = new Form2();
                GlobalInfo.debugForm.Show();
            }

            GlobalInfo.viperVersion = GetViperVersion();
            GlobalInfo.settings.DebugMode = "false";
            GlobalInfo.settings.DownloadName = string.Empty;
            GlobalInfo.settings.DownloadPath = string.Empty;
            GlobalInfo.settings.UploadName = string.Empty;
            GlobalInfo.settings.UploadPath = string.Empty;
            GlobalInfo.settings.RegistrationID = string.Empty;
            GlobalInfo.settings.RemoteServiceCode = string.Empty;
            GlobalInfo.settings.ModemID = String.Empty;
            GlobalInfo.settings.VNCKeepAlive = "false"; // disabled
            GlobalInfo.settings.SaveSettings();

            log.Write(MessageHeader.STATUS, "--------------START-----------", "TRANSPORT MANAGER");
        }

        /// <summary>
        /// components holds syncClock, so disposing the form stops and releases the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and event wiring only. Both btnTestJob and btnTestWeb feed
        /// EventGlobal.SendEverestMessage, and the 300000 timer interval is replaced by SetupTimer
        /// during construction.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnClose = new System.Windows.Forms.Button();
            this.syncClock = new System.Windows.Forms.Timer(this.components);
            this.btnRegister = new System.Windows.Forms.Button();
            this.txtDisplay = new System.Windows.Forms.TextBox();
            this.btnStartServices = new System.Windows.Forms.Button();
            this.btnStopServices = new System.Windows.Forms.Button();
            this.btnTestJob = new System.Windows.Forms.Button();
            this.btnTestWeb = new System.Windows.Forms.Button();
            this.textBoxJobURL = new System.Windows.Forms.TextBox();
            this.textBoxWebURL = new System.Windows.Forms.TextBox();
            this.textBoxWebPriority = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // btnClose
            this.btnClose.Location = new System.Drawing.Point(398, 306);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(87, 52);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // syncClock
            this.syncClock.Interval = 300000;
            this.syncClock.Tick += new System.EventHandler(this.SyncronizationTick);
            // btnRegister
            this.btnRegister.Location = new System.Drawing.Point(402, 18);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(83, 23);
            this.btnRegister.TabIndex = 10;
            this.btnRegister.Text = "Register";
            this.btnRegister.UseVisualStyleBackColor = true;
            this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
            // txtDisplay
            this.txtDisplay.Location = new System.Drawing.Point(13, 18);
            this.txtDisplay.Multiline = true;
            this.txtDisplay.Name = "txtDisplay";
            this.txtDisplay.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDisplay.Size = new System.Drawing.Size(380, 211);
            this.txtDisplay.TabIndex = 0;
            this.txtDisplay.TabStop = false;
            // btnStartServices
            this.btnStartServices.Location = new System.Drawing.Point(402, 47);
            this.btnStartServices.Name = "btnStartServices";
            this.btnStartServices.Size = new System.Drawing.Size(83, 23);
            this.btnStartServices.TabIndex = 11;
            this.btnStartServices.Text = "Start Services";
            this.btnStartServices.UseVisualStyleBackColor = true;
            this.btnStartServices.Click += new System.EventHandler(this.btnStartServices_Click);
            // btnStopServices
            this.btnStopServices.Location = new System.Drawing.Point(402, 76);
            this.btnStopServices.Name = "btnStopServices";
            this.btnStopServices.Size = new System.Drawing.Size(83, 23);
            this.btnStopServices.TabIndex = 12;
            this.btnStopServices.Text = "Stop Services";
            this.btnStopServices.UseVisualStyleBackColor = true;
            this.btnStopServices.Click += new System.EventHandler(this.btnStopServices_Click);
            // btnTestJob
            this.btnTestJob.Location = new System.Drawing.Point(379, 248);
            this.btnTestJob.Name = "btnTestJob";
            this.btnTestJob.Size = new System.Drawing.Size(105, 23);
            this.btnTestJob.TabIndex = 13;
            this.btnTestJob.Text = "Send Job URL";
            this.btnTestJob.UseVisualStyleBackColor = true;
            this.btnTestJob.Click += new System.EventHandler(this.btnTestURL_Click);
            // btnTestWeb
            this.btnTestWeb.Location = new System.Drawing.Point(379, 277);
            this.btnTestWeb.Name = "btnTestWeb";
            this.btnTestWeb.Size = new System.Drawing.Size(105, 23);
            this.btnTestWeb.TabIndex = 14;
            this.btnTestWeb.Text = "Send Web URL";
            this.btnTestWeb.UseVisualStyleBackColor = true;
            this.btnTestWeb.Click += new System.EventHandler(this.btnTestWeb_Click);
            // textBoxJobURL
            this.textBoxJobURL.Location = new System.Drawing.Point(12, 248);
            this.textBoxJobURL.Name = "textBoxJobURL";
            this.textBoxJobURL.Size = new System.Drawing.Size(361, 20);
            this.textBoxJobURL.TabIndex = 15;
            // textBoxWebURL
            this.textBoxWebURL.Location = new System.Drawing.Point(12, 279);
            this.textBoxWebURL.Name = "textBoxWebURL";
            this.textBoxWebURL.Size = new System.Drawing.Size(290, 20);
            this.textBoxWebURL.TabIndex = 16;
            // textBoxWebPriority
            this.textBoxWebPriority.Location = new System.Drawing.Point(316, 279);
            this.textBoxWebPriority.Name = "textBoxWebPriority";
            this.textBoxWebPriority.Size = new System.Drawing.Size(57, 20);
            this.textBoxWebPriority.TabIndex = 17;
            // Form1
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(495, 368);
            this.Controls.Add(this.textBoxWebPriority);
            this.Controls.Add(this.textBoxWebURL);
            this.Controls.Add(this.textBoxJobURL);
            this.Controls.Add(this.btnTestWeb);
            this.Controls.Add(this.btnTestJob);
            this.Controls.Add(this.btnStopServices);
            this.Controls.Add(this.btnStartServices);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.txtDisplay);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TransportManager";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
