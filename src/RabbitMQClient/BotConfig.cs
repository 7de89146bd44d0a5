/*
 * Loads the whole key/value configuration once through ConfigParser.LoadConfig and builds one
 * static config object per bot from that same dictionary. Static field initializers run in the
 * order they are written. That order puts allConfiguration first, so it is filled before any bot
 * config reads it. The constructor holds no state, because every member is static.
 */
using System.Collections.Generic;
using Slingshot.HighAvailabilityMessaging.Utilities;
using Slingshot.HighAvailabilityMessaging.Bots.Config;
using Slingshot.HighAvailabilityMessaging.Bots.FileTransfer;

namespace TransportManager.RabbitMQClient
{
    /// <summary>
    /// Contains all Slingshot Bot configurations
    /// </summary>
    public class BotConfig
    {
        /// <summary>
        /// BotConig constructor
        /// </summary>
        public BotConfig()
        {
        }

        /// <summary>
        /// Public and not readonly. FileTransfer builds its own per-instance config objects from
        /// this same dictionary, so touching it also forces these static configs to initialize.
        /// </summary>
        public static Dictionary<string, string> allConfiguration = ConfigParser.LoadConfig();

        //Job Configurations
        public static readonly JobBotConfig jobBotConfig = new JobBotConfig(allConfiguration);
        public static readonly WebPageBotConfig webPageBotConfig = new WebPageBotConfig(allConfiguration);

        //DFT Configurations
        public static readonly FileSenderBotConfig fileSenderBotConfig = new FileSenderBotConfig(allConfiguration);
        public static readonly FileListenerBotConfig fileListenerBotConfig = new FileListenerBotConfig(allConfiguration);
        public static readonly FileStatusSenderBotConfig fileStatusSenderBotConfig = new FileStatusSenderBotConfig(allConfiguration);

        //Power Sender Bot Configurations
        public static readonly PowerSenderBotConfig powerSenderConfig = new PowerSenderBotConfig(allConfiguration);

        //Initialization Configurations
        public static readonly FeatureListenerBotConfig initializationBotConfig = new FeatureListenerBotConfig(allConfiguration);

    }
}
