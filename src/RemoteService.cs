/*
 * Starts and stops a remote-screen viewer executable that connects out to a repeater, and mirrors
 * its state into the global status flags and zulu messages. A successful start marks the service
 * active, posts a start message and starts an hourly timer that posts a keep-alive while active.
 * Stopping runs the viewer with -kill, stops the timer, clears the flags and posts a stop message.
 * Failures pulse a failure bit and leave the service marked inactive.
 */
using System;
using System.Threading;
using System.ServiceProcess;
using System.Diagnostics;
using System.IO;
using GalviVia;

namespace TransportManager
{
    class RemoteService
    {
        private const int SERVICE_TIMEOUT = 10000;
        private const string VNC_SERVICE = @"C:\Program Files\UltraVNC\WinVNC.exe";
        /// <summary>
        /// Holds the result of the last start or stop call; nothing inspects the viewer process to
        /// update it.
        /// </summary>
        private bool VNCStatus;
        /// <summary>
        /// A Windows Forms timer raises Tick through a message loop, so keep-alives only fire while
        /// one is running on the thread that owns the timer.
        /// </summary>
        private System.Windows.Forms.Timer keepAliveTimer = new System.Windows.Forms.Timer();
        private MessagingManager zulu = new MessagingManager(TargetApp.zulu);
        private TMLog log = TMLog.Logger;

        public RemoteService()
        {
            VNCStatus = false;
            
            // The timer is only configured here; it starts after a successful start.
            keepAliveTimer.Interval = GlobalInfo.ONE_HOUR;
            keepAliveTimer.Tick += new EventHandler(KeepAliveTick);
        }

        public bool StartRemoteService()
        {
            try
            {
                // StartService returns false for a missing executable, a null session code, or any
                // argument that fails IsSafeArgument.
                bool retVal = StartService(VNC_SERVICE, SERVICE_TIMEOUT);

                if (retVal)
                {
                    GlobalInfo.flags.SetStatus(false, (int)STATUS_FLAGS.REMOTE_SERVICE_START_FAILURE);
                    GlobalInfo.flags.SetStatus(true, (int)STATUS_FLAGS.REMOTE_SERVICE_ACTIVE);
                    keepAliveTimer.Start();
                    zulu.PostMsg(44553u);
                    VNCStatus = true;
                }
                else // start service failed
                {
                    // Setting the start-failure bit and then clearing it right away leaves it
                    // cleared; any observer of SetStatus sees the pulse.
                    GlobalInfo.flags.SetStatus(true, (int)STATUS_FLAGS.REMOTE_SERVICE_START_FAILURE);
                    GlobalInfo.flags.SetStatus(false, (int)STATUS_FLAGS.REMOTE_SERVICE_START_FAILURE);
                    VNCStatus = false;
                }
                return retVal;
            }
            catch(InvalidOperationException err)
            {
                // Process.Start can throw InvalidOperationException. That case gets the same
                // failure-bit pulse as any other failed start.
                log.Write(MessageHeader.ERROR, err.Message, "StartRemoteService");
                GlobalInfo.flags.SetStatus(true, (int)STATUS_FLAGS.REMOTE_SERVICE_START_FAILURE);
                GlobalInfo.flags.SetStatus(false, (int)STATUS_FLAGS.REMOTE_SERVICE_START_FAILURE);
                VNCStatus = false;
                return false;
            }
        }

        public bool StopRemoteService()
        {

            try
            {
                // If this throws, the timer keeps running and the active flag stays set.
                StopService(VNC_SERVICE, SERVICE_TIMEOUT);
                keepAliveTimer.Stop();
            }
            catch (InvalidOperationException err)
            {
                log.Write(MessageHeader.ERROR, err.Message, "StopRemoteService");
                GlobalInfo.flags.SetStatus(true, (int)STATUS_FLAGS.REMOTE_SERVICE_STOP_FAILURE);
                GlobalInfo.flags.SetStatus(false, (int)STATUS_FLAGS.REMOTE_SERVICE_STOP_FAILURE);
                return false;
            }

            // This clears both the stop-error bit and the running bit together.
            GlobalInfo.flags.SetStatus(false, (int)(STATUS_FLAGS.REMOTE_SERVICE_STOP_FAILURE | STATUS_FLAGS.REMOTE_SERVICE_ACTIVE));
            zulu.PostMsg(44554u);
            VNCStatus = false;
            return true;
        }

        public bool IsRemoteServiceActive()
        {
            return VNCStatus;
        }

        private void KeepAliveTick(object sender, EventArgs e)
        {
            if (IsRemoteServiceActive())
            {
                zulu.PostMsg(44555u);
            }
        }

        public bool StartService(string serviceName, int timeoutMilliseconds)
        {
            string funcName = new StackTrace().GetFrame(0).GetMethod().Name;
            // parseFeaturesIni is called before RemoteServiceCode is read, so whatever it
            // refreshes applies to this start.
            GlobalInfo.parseFeaturesIni();
            
            string sessionID = GlobalInfo.settings.RemoteServiceCode;

            if (sessionID != null)
            {
                // Only the first hyphen is removed: "AB-CD-EF" becomes "ABCD-EF".
                if (sessionID.Contains("-"))
                    sessionID = sessionID.Remove(sessionID.IndexOf('-'), 1);

                // The values are joined into one command line without quoting, so anything
                // containing whitespace or a double quote is refused. An empty repeater IP or port
                // still passes this check.
                if (File.Exists(serviceName) && IsSafeArgument(sessionID) && IsSafeArgument(GlobalInfo.repeaterIP) && IsSafeArgument(GlobalInfo.serverPort))
                {
                    log.Write(MessageHeader.STATUS, "[IP: " + GlobalInfo.repeaterIP + " Port: " + GlobalInfo.serverPort + " Session ID: " + sessionID + "]", funcName);
                    string arguments = "-id:"+ sessionID +" -autoreconnect -connect " + GlobalInfo.repeaterIP + "::" + GlobalInfo.serverPort + " -run";

                    // the viewer runs on its own; its process handle is released at once
                    using (Process.Start(serviceName, arguments))
                    {
                    }

                    // Waits one second after launch. A true result only means the process was
                    // started, not that it connected.
                    Thread.Sleep(GlobalInfo.ONE_SECOND);

                    return true;
                }
            }
            return false;

        }
        public void StopService(string serviceName, int timeoutMilliseconds)
        {
            if (File.Exists(serviceName))
            {
                // The -kill run is not waited on. If the executable is missing, nothing happens
                // and StopRemoteService still reports success.
                Process.Start(serviceName, "-kill");
            }
        }

        public bool IsServiceRunning(string serviceName)
        {
            // The name is looked up as an installed Windows service, not as an executable path.
            using (ServiceController serviceController = new ServiceController(serviceName))
            {
                if (serviceController.Status == ServiceControllerStatus.Running)
                    return true;
            }
            return false;
        }

        private static bool IsSafeArgument(string value)
        {
            // Null or empty is accepted.
            if (string.IsNullOrEmpty(value))
                return true;

            foreach (char c in value)
            {
                if (char.IsWhiteSpace(c) || c == '"')
                    return false;
            }
            return true;
        }
    }
}
