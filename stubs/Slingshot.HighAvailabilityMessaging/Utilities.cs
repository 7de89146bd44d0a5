// Stand-in for the maker's messaging library: configuration and broker connection over a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Slingshot.HighAvailabilityMessaging.Bots.Config;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;

namespace Slingshot.HighAvailabilityMessaging.Utilities
{
    /// <summary>
    /// Reads Slingshot.config (key=value lines) beside the executable.
    /// </summary>
    public static class ConfigParser
    {
        public static Dictionary<string, string> LoadConfig()
        {
            Dictionary<string, string> config = new Dictionary<string, string>();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Slingshot.config");
            foreach (KeyValuePair<string, string> pair in Frame.Read(path))
                config[pair.Key] = pair.Value;
            return config;
        }
    }

    /// <summary>
    /// A bot's link to the broker: the device folder must exist and its password file must hold the
    /// password the bot was given. Connecting runs on the bot's own background thread, which then
    /// polls until the bot stops.
    /// </summary>
    public abstract class AutoConnection
    {
        public delegate void MaxConnectionAttemptsReachedDelegate(AutoConnection sender);

        protected readonly BotConfigBase config;
        protected readonly FrameFeature feature;
        protected readonly string deviceID;
        private readonly string password;
        private readonly MaxConnectionAttemptsReachedDelegate onMaxAttempts;
        private volatile bool running;

        protected AutoConnection(BotConfigBase config, FrameFeature feature, string deviceID, string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            this.config = config;
            this.feature = feature;
            this.deviceID = deviceID;
            this.password = password;
            this.onMaxAttempts = onMaxAttempts;
        }

        protected string DeviceFolder
        {
            get { return Path.Combine(config.BrokerFolder, deviceID ?? string.Empty); }
        }

        /// <summary>
        /// Where sent frames go and received ones came from: the feature's queue, else the device.
        /// </summary>
        protected string Route
        {
            get { return feature != null && !string.IsNullOrEmpty(feature.QueueName) ? feature.QueueName : deviceID; }
        }

        /// <summary>
        /// The files waiting in one of the device's folders, oldest name first.
        /// </summary>
        protected string[] Incoming(string folder)
        {
            string path = Path.Combine(DeviceFolder, folder);
            if (!Directory.Exists(path))
                return new string[0];
            string[] files = Directory.GetFiles(path);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        /// <summary>
        /// True when the broker accepts this device and password.
        /// </summary>
        protected bool Authorized()
        {
            string passwordFile = Path.Combine(DeviceFolder, "password");
            return deviceID != null && password != null && File.Exists(passwordFile)
                && File.ReadAllText(passwordFile).Trim() == password;
        }

        protected void Connect()
        {
            running = true;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        protected void Disconnect()
        {
            running = false;
        }

        private void Run()
        {
            for (int attempt = 1; running && !Authorized(); attempt++)
            {
                if (attempt >= config.MaxConnectionAttempts)
                {
                    running = false;
                    try
                    {
                        if (onMaxAttempts != null) onMaxAttempts(this);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.Message);
                    }
                    return;
                }
                Thread.Sleep(config.PollMilliseconds);
            }
            if (running) OnConnected();
            while (running)
            {
                try
                {
                    Poll();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(GetType().Name + ": " + e);
                }
                Thread.Sleep(config.PollMilliseconds);
            }
            OnDisconnected();
        }

        protected virtual void OnConnected() { }
        protected virtual void OnDisconnected() { }
        protected virtual void Poll() { }

        /// <summary>
        /// Writes a frame into the device's sent folder; refused while the broker does not accept
        /// the device.
        /// </summary>
        protected bool Send(object frame)
        {
            if (!Authorized())
            {
                Console.Error.WriteLine(GetType().Name + ": broker refused " + deviceID);
                return false;
            }
            Frame.Write(Path.Combine(DeviceFolder, "sent"), frame);
            return true;
        }

        public override string ToString()
        {
            return GetType().Name + " [" + DeviceFolder + "]";
        }
    }
}
