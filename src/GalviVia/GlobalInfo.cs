using System;
using TransportManager;

namespace GalviVia
{
    /// <summary>
    /// Process-wide settings, constants and paths. Paths are resolved once in the static
    /// constructor, from the platform index.
    /// </summary>
    class GlobalInfo
    {
        // const data members
        public const int MS_PER_SECOND = 1000;
        public const int MS_PER_MINUTE = 60000;

        public const int ONE_HOUR = 3600000;
        public const int ONE_SECOND = 1000;
        public const int HALF_SECOND = 500;

        public const int GIGABYTE = 1073741824;
        public const int MEGABYTE = 1048576;
        public const int KILOBYTE = 1024;

        public const int WEAK_SIGNAL = -120;
        public const int MIN_SIGNAL = -110;
        public const int MAX_SIGNAL = -30;
        /// <summary>
        /// Below WEAK_SIGNAL, so a failed modem query can't be mistaken for a real weak reading.
        /// </summary>
        public const int BAD_SIGNAL = -130;

        // settings data
        public static SettingsXML settings;
        public static Status flags;
        public static Features features;
        public static Form2 debugForm;

        // active directory to search for the processes and files
        public static string[] ExecutableDir = { "d:\\viper\\bin", "c:\\viper\\bin" };

        // platform root directory
        public static string[] PlatformDir = { "d:\\viper", "c:\\viper" };

        // location of the wireless folder
        public static string[] WirelessDir = { "d:\\viper\\Wireless", "c:\\viper\\Wireless" };

        // application data folder
        public static string[] DataDirectory = { "d:\\viper\\data", "c:\\viper\\data" };

        // name of the application process to check for
        public static string[] PlatformProcess = { "zulu.exe", "zulu.exe" };

        // zulu mailbox file path
        public static string LOCAL_OUTBOX, LOCAL_INBOX, LOCAL_OUTBOX_ACTIVE, LOCAL_INBOX_ACTIVE, LOCAL_MAILBOX_CACHE;

        // viper, wireless and data folder directory
        public static string VIPER_FOLDER, WIRELESS_FOLDER, DATA_FOLDER, TEMP_FOLDER, PACKAGE_FOLDER;

        // wireless settings file path and name
        public static string xmlSettingsFilePath, xmlFileTransferHistoryFilePath, featuresIniFilePath;

        // zulu ini file path
        public static string zuluIniPath;

        // viper version
        public static string viperVersion;

        // server repeater ip and port for connection
        public static string repeaterIP, serverPort;

        // ethernet/internet connected status
        public static bool ethernetConnected, internetConnected;

        // peforms signal streng polling at a certain rate
        public static bool pollSignalStrength;

        // agx platform enabled
        public static bool agXEnabled;

        // turn on debug mode for Wi
        public static bool debugMode;

        // tells the modem to stay alive
        public static bool vncKeepAlive;

        // polling interval for the server check
        public static int serverPollInterval;

        // polling interval for signal strength
        public static int signalPollInterval;

        // slinghsot service registration status
        public static bool slingshotRegistered;

        // flag to turn on slingshot
        public static bool slingshotActivated;

        // used to determine code paths for implementation
        public enum PLATFORMID { VIPER_PRO, DESKTOP };
        public enum TRANSFER_STATUS { STOP, START };

        public static int polygonCount = 0;

        /// <summary>
        /// Each path comes from index 0 (the d: drive) when zulu.exe exists in ExecutableDir[0],
        /// and from index 1 (c:) otherwise. A file appearing later does not change paths already
        /// built.
        /// </summary>
        static GlobalInfo()
        {
            // mailbox folders
            LOCAL_OUTBOX = PlatformDir[GetPlatformID()] + "\\MailBox\\Outbox";
            LOCAL_INBOX = PlatformDir[GetPlatformID()] + "\\MailBox\\Inbox";
            LOCAL_OUTBOX_ACTIVE = PlatformDir[GetPlatformID()] + "\\Mailbox\\Outbox\\Active";
            LOCAL_INBOX_ACTIVE = PlatformDir[GetPlatformID()] + "\\Mailbox\\Inbox\\Active";
            LOCAL_MAILBOX_CACHE = PlatformDir[GetPlatformID()] + "\\Mailbox\\Cache";

            // platform folders
            VIPER_FOLDER = PlatformDir[GetPlatformID()];
            WIRELESS_FOLDER = WirelessDir[GetPlatformID()];
            DATA_FOLDER = DataDirectory[GetPlatformID()];
            TEMP_FOLDER = WirelessDir[GetPlatformID()] + "\\temp";
            PACKAGE_FOLDER = PlatformDir[GetPlatformID()] + "\\package";

            // settings files
            xmlSettingsFilePath = WirelessDir[GetPlatformID()] + "\\settings.xml";
            xmlFileTransferHistoryFilePath = WirelessDir[GetPlatformID()] + "\\fileTransferHistory.xml";
            featuresIniFilePath = WirelessDir[GetPlatformID()] + "\\features.ini";
            zuluIniPath = DataDirectory[GetPlatformID()] + "\\zulu.ini";

            viperVersion = String.Empty;
            repeaterIP = String.Empty;
            serverPort = String.Empty;
        }

        /// <summary>
        /// used to determine the current platform being used by the transport manager
        /// </summary>
        /// <returns>returns the platform ID, currently supporting ViperPro and Desktop</returns>
        public static int GetPlatformID()
        {
            // determine what platform we are using
            for (int i = 0; i < 1; i++)
            {
                // this is the viper pro platform, which is currently the only supported platform
                if (System.IO.File.Exists(ExecutableDir[i] + "\\" + PlatformProcess[i]))
                    return i;
            }

            // default to desktop platform
            return (int)PLATFORMID.DESKTOP;
        }

        /// <summary>
        /// converts C# DateTime to a string for UTC time
        /// </summary>
        public static string GetUTCTime()
        {
            // get current UTC time
            DateTime timeStamp = DateTime.UtcNow;

            // MM/dd/yyyy HH:mm:ss, e.g. 03/07/2024 14:05:09; the separators come from the current
            // culture.
            return String.Format("{0:MM/dd/yyyy HH:mm:ss}", timeStamp);
        }

        /// <summary>
        /// converts C# DateTiem to a string for Local time
        /// </summary>
        public static string GetLocalTime()
        {
            // get current local data/time
            DateTime timeStamp = DateTime.Now;

            return String.Format("{0:MM/dd/yyyy HH:mm:ss}", timeStamp);
        }

        /// <summary>
        /// wireless capable determines if device ID, ethernet connectivity and viper version exist
        /// </summary>
        public static bool WirelessCapable()
        {
            // settings must already be loaded, or this throws.
            if (GlobalInfo.settings.DeviceID != null &&
                GlobalInfo.ethernetConnected &&
                GlobalInfo.settings.EverestCode != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// parse the features.ini file for the repeater IP address and the server port
        /// and the remote service
        /// </summary>
        /// <returns>true if file parsed correctly, false otherwise</returns>
        public static bool parseFeaturesIni()
        {
            // file reader
            System.IO.StreamReader reader;

            // file string value
            string input = String.Empty;

            // if the file exist, parse it
            if (System.IO.File.Exists(featuresIniFilePath))
            {
                // open the file
                try
                {
                    reader = new System.IO.StreamReader(featuresIniFilePath);
                }
                catch
                {
                    return false;
                }

                try
                {
                    // read line by line
                    while ((input = reader.ReadLine()) != null)
                    {
                        // split read information
                        String[] tokens = input.Split(new char[] { '=' });

                        // a line without a value is passed over
                        if (tokens.Length < 2)
                            continue;

                        // what information is located at the token
                        if (tokens[0].Contains("repeaterIP"))
                            GlobalInfo.repeaterIP = tokens[1];
                        else if (tokens[0].Contains("serverPort"))
                            GlobalInfo.serverPort = tokens[1];
                        else if (tokens[0].Contains("sessionID"))
                            GlobalInfo.settings.RemoteServiceCode = tokens[1];
                    }
                }
                finally
                {
                    // release the file
                    reader.Close();
                }

                // update settings file
                GlobalInfo.settings.SaveSettings();
                return true;
            }

            return false;
        }

    }
}
