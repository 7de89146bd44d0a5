// Stand-in for the maker's messaging library: bot configurations, taken from Slingshot.config.
using System.Collections.Generic;
using Slingshot.HighAvailabilityMessaging.Bots.Config;

namespace Slingshot.HighAvailabilityMessaging.Bots.Config
{
    /// <summary>
    /// The broker folder (relative to the working folder), the part size, the connection attempts
    /// and the poll period of a bot.
    /// </summary>
    public class BotConfigBase
    {
        public BotConfigBase(Dictionary<string, string> config)
        {
            BrokerFolder = config.ContainsKey("BrokerFolder") ? config["BrokerFolder"] : "broker";
            FilePartSize = Value(config, "FilePartSize", 65536);
            MaxConnectionAttempts = Value(config, "MaxConnectionAttempts", 5);
            PollMilliseconds = Value(config, "PollMilliseconds", 500);
        }

        public string BrokerFolder { get; private set; }
        public int FilePartSize { get; private set; }
        public int MaxConnectionAttempts { get; private set; }
        public int PollMilliseconds { get; private set; }

        private static int Value(Dictionary<string, string> config, string key, int defaultValue)
        {
            return config.ContainsKey(key) ? int.Parse(config[key]) : defaultValue;
        }
    }

    public class JobBotConfig : BotConfigBase { public JobBotConfig(Dictionary<string, string> config) : base(config) { } }
    public class WebPageBotConfig : BotConfigBase { public WebPageBotConfig(Dictionary<string, string> config) : base(config) { } }
    public class PowerSenderBotConfig : BotConfigBase { public PowerSenderBotConfig(Dictionary<string, string> config) : base(config) { } }
    public class FeatureListenerBotConfig : BotConfigBase { public FeatureListenerBotConfig(Dictionary<string, string> config) : base(config) { } }
    public class PolygonBotConfig : BotConfigBase { public PolygonBotConfig(Dictionary<string, string> config) : base(config) { } }
}

namespace Slingshot.HighAvailabilityMessaging.Bots.FileTransfer
{
    public class FileSenderBotConfig : BotConfigBase { public FileSenderBotConfig(Dictionary<string, string> config) : base(config) { } }
    public class FileListenerBotConfig : BotConfigBase { public FileListenerBotConfig(Dictionary<string, string> config) : base(config) { } }
    public class FileStatusSenderBotConfig : BotConfigBase { public FileStatusSenderBotConfig(Dictionary<string, string> config) : base(config) { } }
}
