/*
 * Tracks whether a network, the wireless modem and the internet are reachable, and reports this to
 * the zulu processes and to the status flags. The constructor subscribes to network availability
 * changes and runs one check. StartUpdate then starts a timer whose handler reads the modem,
 * resets a bad reading to BAD_SIGNAL and checks again. When a network is up, a check pushes status
 * and starts a background ping thread that sets internetConnected and pushes status again; when
 * none is up, it stops the modem and clears the fields first. WirelessDNS loads the ping addresses
 * from an XML file and writes built-in defaults when the file is absent.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.IO;
using System.Xml;
using GalviVia;

namespace TransportManager
{
    class CommStatusManager
    {
        /// <summary>
        /// Number of tries in Ping; the try with index 2 goes to a different site than the first
        /// two.
        /// </summary>
        const int PING_ATEMPTS = 3;

        /// <summary>
        /// Windows Forms timer, so Tick is raised through the message loop of the thread that
        /// created this object.
        /// </summary>
        Timer signalStrength = new Timer();
        /// <summary>
        /// Filled by WirelessModem.Connect and emptied by ClearCommStatus.
        /// </summary>
        String vncCode = String.Empty;
        /// <summary>
        /// BAD_SIGNAL (-130) stands for "no signal"; it is also the reset value whenever the modem
        /// reading is out of range or the network drops.
        /// </summary>
        int modemSignal = GlobalInfo.BAD_SIGNAL;
        /// <summary>
        /// Filled by WirelessModem.Connect and written to settings.ModemID on every status push, so
        /// after ClearCommStatus an empty ID is saved.
        /// </summary>
        String modemID = String.Empty;

        private TMLog log = TMLog.Logger;
        MessagingManager zulu = new MessagingManager(TargetApp.zulu);

        /// <summary>
        /// Non-null while a ping thread is running; PingSlingshot checks it to refuse a second
        /// thread.
        /// </summary>
        System.Threading.Thread pingThread = null;

        /// <summary>
        /// Static, so it serializes network-change callbacks across all instances and two change
        /// events never run CheckCommStatus at once.
        /// </summary>
        static object locker = new object();
        /// <summary>
        /// Static and shared by UpdateViperCommStatus and PingSlingshot, so a status push and the
        /// ping-thread check never run at the same time.
        /// </summary>
        static object locker1 = new object();

        public CommStatusManager()
        {
            NetworkChange.NetworkAvailabilityChanged +=
                new NetworkAvailabilityChangedEventHandler(NetworkAvailabilityChanged);

            // The first check runs before the timer is configured, so a status push and a ping
            // happen at construction even if StartUpdate is never called.
            CheckCommStatus();

            // The interval is in milliseconds; the timer is only configured here and runs once
            // StartUpdate is called.
            signalStrength.Interval = GlobalInfo.signalPollInterval;
            signalStrength.Tick += new EventHandler(SignalStrengthUpdate);
        }

        public void StartUpdate()
        {
            signalStrength.Start();
        }

        public void StopUpdate()
        {
            signalStrength.Stop();
        }

        /// <summary>
        /// Reads the modem only while a network is up, then rechecks status on every tick; the
        /// timer is restarted only when GlobalInfo.pollSignalStrength is set, so clearing that flag
        /// ends polling after the current tick.
        /// </summary>
        private void SignalStrengthUpdate(object sender, EventArgs e)
        {
            // The current method's name, taken from the stack frame, is used as the log tag.
            String methodBase = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;

            // Stopping first means the next interval counts from the end of this pass, not its
            // start, however long the modem read and check take.
            signalStrength.Stop();

            log.Write(MessageHeader.STATUS, "Enter signal strength", methodBase);

            if (GlobalInfo.ethernetConnected)
            {
                // Connect fills all three fields by reference; they are logged as returned, before
                // the range check below.
                WirelessModem.Connect(ref vncCode, ref modemSignal, ref modemID);
                log.Write(MessageHeader.STATUS, "Signal Strength [" + modemSignal + "]", methodBase);
                log.Write(MessageHeader.STATUS, "VNC Code [" + vncCode + "]", methodBase);
                log.Write(MessageHeader.STATUS, "Modem ID [" + modemID + "]", methodBase);
                // Readings outside MIN_SIGNAL..MAX_SIGNAL (-110..-30), or exactly 0, count as lost
                // signal. For example, -115 or -20 resets to BAD_SIGNAL, while -75 is kept.
                if ((modemSignal < GlobalInfo.MIN_SIGNAL) ||
                    (modemSignal > GlobalInfo.MAX_SIGNAL) ||
                    (modemSignal == 0))
                {
                    log.Write(MessageHeader.STATUS, "Lost signal from modem", methodBase);
                    modemSignal = GlobalInfo.BAD_SIGNAL;
                }
            }

            // Runs whether or not the modem was read, so a dropped network is also noticed on a
            // tick.
            CheckCommStatus();
            log.Write(MessageHeader.STATUS, "Exit signal strength", methodBase);
            if (GlobalInfo.pollSignalStrength) signalStrength.Start();
        }

        void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            lock (locker)
            {
                CheckCommStatus();
            }            
        }

        /// <summary>
        /// Sets ethernetConnected and then takes one of two paths. In the connected path,
        /// internetConnected keeps its old value until the ping thread finishes, so the first push
        /// reports the previous internet result.
        /// </summary>
        public void CheckCommStatus()
        {
            String methodBase = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;

            log.Write(MessageHeader.STATUS, "Enter", methodBase);
            
            // True when any network interface is up, so the ethernet flag stands for any network
            // connection, not only a wired one.
            GlobalInfo.ethernetConnected = NetworkInterface.GetIsNetworkAvailable();
            if (GlobalInfo.ethernetConnected)
            {
                // Pushed before the ping so zulu sees the new network state at once.
                this.UpdateViperCommStatus();
                
                log.Write(MessageHeader.STATUS, "ethernet connection available", methodBase);
                // Returns at once; the ping result arrives later from the background thread.
                this.PingSlingshot();
            }
            else
            {
                log.Write(MessageHeader.STATUS, "ethernet connection not available", methodBase);
                // The modem is stopped and the fields cleared before the push, so
                // UpdateViperCommStatus saves an empty modem ID and sends BAD_SIGNAL.
                WirelessModem.StopModem();
                ClearCommStatus();

                // Posted to every running zulu process ahead of the status messages.
                zulu.PostMsg(44550, IntPtr.Zero);
                this.UpdateViperCommStatus();
            }

            log.Write(MessageHeader.STATUS, "Exit", methodBase);
        }

        /// <summary>
        /// Runs both on the caller's thread and on the ping thread, which is why it takes locker1.
        /// It saves settings, posts the signal value under two message numbers and sends the status
        /// flags.
        /// </summary>
        public void UpdateViperCommStatus()
        {
            lock (locker1)
            {
                String methodBase = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                log.Write(MessageHeader.STATUS, "ethernet status [" + GlobalInfo.ethernetConnected + "]", methodBase);
                log.Write(MessageHeader.STATUS, "internet status [" + GlobalInfo.internetConnected + "]", methodBase);

                // Only an empty stored code is replaced, so once a non-empty code is saved, later
                // codes from the modem do not overwrite it.
                if (String.IsNullOrEmpty(GlobalInfo.settings.RemoteServiceCode)) GlobalInfo.settings.RemoteServiceCode = vncCode;

                GlobalInfo.settings.ModemID = modemID;
                // Settings are saved on every push, which includes each poll tick, each network
                // change and each ping result.
                GlobalInfo.settings.SaveSettings();

                // The signal is carried in wParam, so a reading of -75 arrives as a negative
                // pointer-sized integer.
                zulu.PostMsg(44552, (IntPtr)modemSignal);
                zulu.PostMsg(44559, (IntPtr)modemSignal);

                // The flag is set when the link is down: NO_SUPPORT_NETWORK_DEVICE marks Ethernet
                // and UNREACHABLE_HOST marks internet.
                GlobalInfo.flags.SetStatus(!GlobalInfo.ethernetConnected, (int)STATUS_FLAGS.NO_SUPPORT_NETWORK_DEVICE);
                GlobalInfo.flags.SetStatus(!GlobalInfo.internetConnected, (int)STATUS_FLAGS.UNREACHABLE_HOST);
                GlobalInfo.flags.SendStatus();
            }            
        }

        /// <summary>
        /// Resets all link state to the disconnected values without pushing them; CheckCommStatus
        /// follows it with UpdateViperCommStatus.
        /// </summary>
        public void ClearCommStatus()
        {
            GlobalInfo.ethernetConnected = false;
            GlobalInfo.internetConnected = false;
            modemSignal = GlobalInfo.BAD_SIGNAL;
            vncCode = String.Empty;
            modemID = String.Empty;
        }

        /// <summary>
        /// At most one ping thread runs at a time; a call made while one is running is ignored
        /// rather than queued. The null check and the assignment are locked together.
        /// </summary>
        public void PingSlingshot()
        {
            lock (locker1)
            {
                if (pingThread == null)
                {
                    pingThread = new System.Threading.Thread(PingSlingshotThread);
                    pingThread.Start();
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. WirelessDNS.InitializeDNS must have run first, because
        /// siteList starts null and is indexed here.
        /// </summary>
        private void PingSlingshotThread()
        {
            GlobalInfo.internetConnected = Ping(WirelessDNS.siteList[(int)WirelessDNS.siteIndex.WIRELESS_ICMP_STATUS].address);
            this.UpdateViperCommStatus();

            // Cleared when the thread ends; Ping logs its errors rather than throwing.
            pingThread = null;
        }

        /// <summary>
        /// Returns true on the first reply with Success status; any other status or an exception
        /// counts as a failed try. After each failed try, including the last, there is a pause of
        /// GlobalInfo.ONE_SECOND. A success breaks out before the pause.
        /// </summary>
        public bool Ping(String addressToPing)
        {
            String methodBase = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            bool returnValue = false;

            Ping pingRequest = new Ping();
            PingReply pingReply = null;

            // get ping response several attempts in case internet is down temporarily
            for (int x = 0; x < PING_ATEMPTS; x++)
            {
                try
                {
                    // x is 2 only on the third try, so changing PING_ATEMPTS changes when the
                    // fallback address is used, or whether it is used at all.
                    if (x==2) addressToPing = WirelessDNS.siteList[(int)WirelessDNS.siteIndex.WIRELESS_GOOGLE_HOME].address;
                    log.Write(MessageHeader.STATUS, "ping request [" + addressToPing + "]", methodBase);
                    pingReply = pingRequest.Send(addressToPing);
                    log.Write(MessageHeader.STATUS, "ping reply [" + pingReply.Status + "]", methodBase);

                    if (pingReply.Status == IPStatus.Success)
                    {
                        returnValue = true;
                        break;
                    }
                }
                catch (Exception pe)
                {
                    log.Write(MessageHeader.ERROR, pe.Message, methodBase);
                    returnValue = false;
                }

                // give network a bit of time to recover
                System.Threading.Thread.Sleep(GlobalInfo.ONE_SECOND);
            }

            pingRequest.Dispose();
            return returnValue;
        }
    }

    /// <summary>
    /// siteList is indexed by siteIndex values, and the three default arrays are written in that
    /// order, so all four must keep the same order.
    /// </summary>
    class WirelessDNS
    {
        public enum siteIndex
        {
            WIRELESS_REGISTRATION_SERVER,
            WIRELESS_ICMP_STATUS,
            WIRELESS_SITE_INFO,
            WIRELESS_GOOGLE_HOME,
            WIRELESS_DURABLE_FILE_TRANSFER
        }

        public static String[] siteName = {
                                            "WIRELESS_REGISTRATION_SERVER",
                                            "WIRELESS_ICMP_STATUS",
                                            "WIRELESS_SITE_INFO",
                                            "WIRELESS_GOOGLE_HOME",
                                            "WIRELESS_DURABLE_FILE_TRANSFER"
                                          };
        public static String[] siteAddress = {
                                            @"http://p00003.wireless.example/",
                                            "p00005.wireless.example",
                                            "http://p00004.wireless.example/default.aspx?deviceID=",
                                            "www.google.com",
                                            "p00006.wireless.example"
                                          };
        public static String[] siteStatus = { "T","T","T","T","T" };

        public static String wirelessDNSXMLpath;

        public static WirelessDNSName[] siteList = null;
        /// <summary>
        /// Sets the size of siteList and the number of defaults written; it must not exceed the
        /// length of the three default arrays.
        /// </summary>
        public static int siteCount = 5;

        /// <summary>
        /// Creates and fills siteList. An existing file takes precedence over the built-in
        /// defaults, which are only used to create a missing file.
        /// </summary>
        public static void InitializeDNS()
        {
            // Only the folder comes from GlobalInfo; the file name is fixed.
            wirelessDNSXMLpath = GlobalInfo.WIRELESS_FOLDER + "\\WirelessDNS.xml";
            if (File.Exists(wirelessDNSXMLpath)) 
            {
                ReadXMLFile();
            }
            else
            {
                CreateXMLFile();
                ReadXMLFile();
            }
        }

        /// <summary>
        /// Overwrites the file, since append is false, with one site element per default, each
        /// holding name, address and status children.
        /// </summary>
        private static void CreateXMLFile()
        {
            if (siteList == null) siteList = new WirelessDNSName[siteCount];

            XmlTextWriter tagWriter = new XmlTextWriter(new StreamWriter(wirelessDNSXMLpath, false));
            tagWriter.Formatting = Formatting.Indented;

            tagWriter.WriteStartElement("WirelessDNSNames");
            for (int i = 0; i < siteCount; i++)
            {
                tagWriter.WriteStartElement("site");
                    tagWriter.WriteElementString("name", siteName[i]);
                    tagWriter.WriteElementString("address", siteAddress[i]);
                    tagWriter.WriteElementString("status", siteStatus[i]);
                tagWriter.WriteEndElement();
            }
            tagWriter.WriteEndElement();

            tagWriter.Flush();
            tagWriter.Close();
        }
        /// <summary>
        /// Fills siteList in document order. A file that cannot be parsed at its start is made
        /// again from the built-in defaults, as a missing one is. Having more than siteCount site
        /// elements causes an index exception.
        /// </summary>
        private static void ReadXMLFile()
        {
            if (siteList == null) siteList = new WirelessDNSName[siteCount];

            XmlTextReader tagReader = null;
            tagReader = new XmlTextReader(wirelessDNSXMLpath);
            // With no resolver, the reader does not fetch external resources such as a DTD.
            tagReader.XmlResolver = null;

            try 
            {
                // Only a failure here triggers the rebuild; errors further into the file are not
                // caught and propagate after the finally block closes the reader.
                tagReader.MoveToContent();
            }
            catch (Exception e)
            {
                TMLog.Logger.Write(MessageHeader.ERROR, e.Message, "ReadXMLFile");
                tagReader.Close();
                tagReader = null;
                CreateXMLFile();
                // The rebuilt file is read by a recursive call, and this call then returns without
                // reading further.
                ReadXMLFile();
                return;
            }

            // Starts at -1 so the first site element lands at index 0; a name, address or status
            // element before any site element would index -1.
            int whichSite = -1;
            try
            {
                while (tagReader.Read()) 
                {
                    switch(tagReader.NodeType) 
                    {
                        case XmlNodeType.Element:
                            if (tagReader.Name == "site")
                            {
                                whichSite++;
                                siteList[whichSite] = new WirelessDNSName();
                            }

                            // This chain is separate from the site check, so a site element is
                            // also tested against these names and matches none of them.
                            if (tagReader.Name == "name")
                            {
                                siteList[whichSite].name = ReadNodeValue(tagReader, tagReader.Name);
                            }
                            else if (tagReader.Name == "address")
                            {
                                siteList[whichSite].address = ReadNodeValue(tagReader, tagReader.Name);
                            }
                            else if (tagReader.Name == "status")
                            {
                                siteList[whichSite].status = ReadNodeValue(tagReader, tagReader.Name);
                            }
                            break;
                    }
                }
            }
            finally
            {
                tagReader.Close();
            }
            tagReader = null;
        }

        /// <summary>
        /// Advances the reader to the end tag named by tag and returns the last text seen. Any
        /// other node type in between, such as a comment after the text, sets the result to null.
        /// An element with an opening and a closing tag but no text returns String.Empty.
        /// </summary>
        private static String ReadNodeValue(XmlTextReader reader, String tag)
        {
            String end = String.Empty; 

            while (reader.Read()) 
            {
                switch(reader.NodeType) 
                {
                    case XmlNodeType.Text:
                        end = reader.Value;
                        break;
                    case XmlNodeType.EndElement:
                        if (tag == reader.Name)
                        {
                            return end;
                        }
                        break;
                    default:
                        end = null;
                        break;
                }
            }
            return end;
        }
    }

    /// <summary>
    /// One site record filled from the XML; a field stays null when its element is missing.
    /// </summary>
    class WirelessDNSName
    {
        public String name = null;
        public String address = null;
        public String status = null;
    }
}
