// Stand-in for the maker's messaging library: the frame and value types the program names.
using System;
using System.Globalization;

namespace Slingshot.HighAvailabilityMessaging.MessagingTypes
{
    public enum TargetApp
    {
        zulu
    }

    public enum BotRoleType
    {
        WirelessListenSender,
        WirelessListenReceiver
    }

    /// <summary>
    /// A feature switched on or off by the server, with the connection it uses.
    /// </summary>
    public class FrameFeature
    {
        public bool Active { get; set; }
        public string FeatureType { get; set; }
        public BotRoleType FeatureRoleType { get; set; }
        public string DeviceName { get; set; }
        public string ExchangeName { get; set; }
        public string Hostname { get; set; }
        public string Port { get; set; }
        public string QueueName { get; set; }
        public string Topic { get; set; }
        public string VirtualHost { get; set; }
    }

    public class FrameEvent
    {
        public FrameEvent()
        {
            Originated = DateTime.UtcNow;
        }

        public string EventType { get; set; }
        public DateTime Originated { get; set; }

        public override string ToString()
        {
            return Frame.Text(this, "; ");
        }
    }

    public class FrameEventJob : FrameEvent
    {
        public Guid JobId { get; set; }
    }

    public class FrameEventPowerOff : FrameEvent
    {
        public FrameEventPowerOff()
        {
            EventType = "PowerOff";
        }
    }

    public class FrameEventWebPage : FrameEvent
    {
        public string Priority { get; set; }
        public string URL { get; set; }
    }

    /// <summary>
    /// One part of a file on its way to or from the broker.
    /// </summary>
    public class FrameFilePart
    {
        public Guid TransferId { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public long Offset { get; set; }
        public int Length { get; set; }
    }

    public class FrameEventFile : FrameEvent
    {
        public FrameEventFile(Guid transferId, string fileName, string destination, long fileSize, string status)
        {
            EventType = GetType().Name.Substring("FrameEvent".Length);
            TransferId = transferId;
            FileName = fileName;
            Destination = destination;
            FileSize = fileSize;
            Status = status;
        }

        public Guid TransferId { get; set; }
        public string FileName { get; set; }
        public string Destination { get; set; }
        public long FileSize { get; set; }
        public string Status { get; set; }
    }

    public class FrameEventFileSent : FrameEventFile
    {
        public FrameEventFileSent(Guid transferId, string fileName, string destination, long fileSize, string status)
            : base(transferId, fileName, destination, fileSize, status) { }
    }

    public class FrameEventFileReceived : FrameEventFile
    {
        public FrameEventFileReceived(Guid transferId, string fileName, string replyTo, long fileSize, string status)
            : base(transferId, fileName, replyTo, fileSize, status) { }
    }

    public class FrameEventFilePartSent : FrameEventFile
    {
        public FrameEventFilePartSent(Guid transferId, string fileName, string destination, long fileSize, int filePartSize, string status)
            : base(transferId, fileName, destination, fileSize, status)
        {
            FilePartSize = filePartSize;
        }

        public int FilePartSize { get; set; }
    }

    public class FrameEventFilePartReceived : FrameEventFile
    {
        public FrameEventFilePartReceived(Guid transferId, string fileName, string replyTo, long fileSize, int filePartSize, string status)
            : base(transferId, fileName, replyTo, fileSize, status)
        {
            FilePartSize = filePartSize;
        }

        public int FilePartSize { get; set; }
    }

    public class GPSPoint
    {
        public GPSPoint(float latitude, float longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public float Latitude { get; private set; }
        public float Longitude { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Latitude, Longitude);
        }
    }

    public class FramePolygonData : FrameEvent
    {
        public GPSPoint Point0 { get; set; }
        public GPSPoint Point1 { get; set; }
        public GPSPoint Point2 { get; set; }
        public GPSPoint Point3 { get; set; }
        public GPSPoint Point4 { get; set; }
        public float ActualRate { get; set; }
        public float TargetRate { get; set; }
        public float Cog { get; set; }
        public float Sog { get; set; }
        public float Altitude { get; set; }
        public int ProductNumber { get; set; }
        public int PolygonID { get; set; }
    }
}
