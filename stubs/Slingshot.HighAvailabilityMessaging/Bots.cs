// Stand-in for the maker's messaging library: the bots that send and listen over the broker folder.
using System;
using System.IO;
using Slingshot.HighAvailabilityMessaging.Bots.Config;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;
using Slingshot.HighAvailabilityMessaging.Utilities;

namespace Slingshot.HighAvailabilityMessaging.Bots
{
    public class PowerSenderBot : AutoConnection
    {
        public delegate void OnPowerSentDelegate(PowerSenderBot caller, FrameEventPowerOff powerEvent, string replyTo);
        private readonly OnPowerSentDelegate onPowerSent;

        internal PowerSenderBot(PowerSenderBotConfig config, OnPowerSentDelegate onPowerSent, string deviceID, string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
            : base(config, null, deviceID, password, onMaxAttempts)
        {
            this.onPowerSent = onPowerSent;
        }

        public void StartSendingPowerState()
        {
            Connect();
        }

        public void SendEventPowerOn()
        {
            FrameEvent powerOn = new FrameEvent();
            powerOn.EventType = "PowerOn";
            Send(powerOn);
        }

        /// <summary>
        /// The last frame of a power sender: it disconnects after it.
        /// </summary>
        public void SendEventPowerOff()
        {
            FrameEventPowerOff powerOff = new FrameEventPowerOff();
            if (Send(powerOff) && onPowerSent != null)
                onPowerSent(this, powerOff, Route);
            Disconnect();
        }
    }

    public static class PowerSenderBotFactory
    {
        public static PowerSenderBot Create(PowerSenderBotConfig config, PowerSenderBot.OnPowerSentDelegate onPowerSent, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            return new PowerSenderBot(config, onPowerSent, deviceID, password, onMaxAttempts);
        }
    }

    public class JobSenderBot : AutoConnection
    {
        public delegate void OnJobSentDelegate(JobSenderBot sender, FrameEvent jobFrame, string replyTo);
        private readonly OnJobSentDelegate onJobSent;

        internal JobSenderBot(JobBotConfig config, FrameFeature feature, OnJobSentDelegate onJobSent, string deviceID, string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
            : base(config, feature, deviceID, password, onMaxAttempts)
        {
            this.onJobSent = onJobSent;
        }

        public void StartSendingJobs() { Connect(); }
        public void StopSendingJobs() { Disconnect(); }
        public void SendJobStart(Guid jobId) { SendJob("JobStart", jobId); }
        public void SendJobPause(Guid jobId) { SendJob("JobPause", jobId); }
        public void SendJobResume(Guid jobId) { SendJob("JobResume", jobId); }
        public void SendJobStop(Guid jobId) { SendJob("JobStop", jobId); }

        private void SendJob(string eventType, Guid jobId)
        {
            FrameEventJob job = new FrameEventJob();
            job.EventType = eventType;
            job.JobId = jobId;
            if (Send(job) && onJobSent != null)
                onJobSent(this, job, Route);
        }
    }

    public static class JobSenderBotFactory
    {
        public static JobSenderBot Create(JobBotConfig config, FrameFeature feature, JobSenderBot.OnJobSentDelegate onJobSent, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            return new JobSenderBot(config, feature, onJobSent, deviceID, password, onMaxAttempts);
        }
    }

    public class PolygonSenderBot : AutoConnection
    {
        public delegate void OnPolygonSentDelegate(PolygonSenderBot sender, FramePolygonData polygonFrame, string replyTo);
        private readonly OnPolygonSentDelegate onPolygonSent;

        internal PolygonSenderBot(PolygonBotConfig config, FrameFeature feature, OnPolygonSentDelegate onPolygonSent, string deviceID, string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
            : base(config, feature, deviceID, password, onMaxAttempts)
        {
            this.onPolygonSent = onPolygonSent;
        }

        public void StartSendingPolygons() { Connect(); }
        public void StopSendingPolygons() { Disconnect(); }

        public void SendPolygon(GPSPoint point0, GPSPoint point1, GPSPoint point2, GPSPoint point3, GPSPoint point4,
            float actualRate, float targetRate, float cog, float sog, float altitude, int productNumber, int polygonID)
        {
            FramePolygonData polygon = new FramePolygonData();
            polygon.EventType = "PolygonData";
            polygon.Point0 = point0;
            polygon.Point1 = point1;
            polygon.Point2 = point2;
            polygon.Point3 = point3;
            polygon.Point4 = point4;
            polygon.ActualRate = actualRate;
            polygon.TargetRate = targetRate;
            polygon.Cog = cog;
            polygon.Sog = sog;
            polygon.Altitude = altitude;
            polygon.ProductNumber = productNumber;
            polygon.PolygonID = polygonID;
            if (Send(polygon) && onPolygonSent != null)
                onPolygonSent(this, polygon, Route);
        }
    }

    public static class PolygonSenderBotFactory
    {
        public static PolygonSenderBot Create(PolygonBotConfig config, FrameFeature feature, PolygonSenderBot.OnPolygonSentDelegate onPolygonSent, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            return new PolygonSenderBot(config, feature, onPolygonSent, deviceID, password, onMaxAttempts);
        }
    }

    /// <summary>
    /// Reads each web page frame (EventType, Priority, URL) the server leaves in webpages/.
    /// </summary>
    public class WebPageListenerBot : AutoConnection
    {
        public delegate void OnWebPageReceivedDelegate(WebPageListenerBot sender, FrameEventWebPage webPageFrame, string replyTo);
        private readonly OnWebPageReceivedDelegate onWebPageReceived;

        internal WebPageListenerBot(WebPageBotConfig config, FrameFeature feature, OnWebPageReceivedDelegate onWebPageReceived, string deviceID, string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
            : base(config, feature, deviceID, password, onMaxAttempts)
        {
            this.onWebPageReceived = onWebPageReceived;
        }

        public void StartReceivingWebPages() { Connect(); }
        public void StopReceivingWebPages() { Disconnect(); }

        protected override void Poll()
        {
            foreach (string path in Incoming("webpages"))
            {
                FrameEventWebPage webPage = Frame.Load<FrameEventWebPage>(path);
                File.Delete(path);
                onWebPageReceived(this, webPage, Route);
            }
        }
    }

    public static class WebPageListenerBotFactory
    {
        public static WebPageListenerBot Create(WebPageBotConfig config, FrameFeature feature, WebPageListenerBot.OnWebPageReceivedDelegate onWebPageReceived, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            return new WebPageListenerBot(config, feature, onWebPageReceived, deviceID, password, onMaxAttempts);
        }
    }

    /// <summary>
    /// Reads each feature frame the server leaves in features/ and hands it to the delegate of its
    /// FeatureType.
    /// </summary>
    public class FeatureListenerBot : AutoConnection
    {
        public delegate void OnDFTFrameFeatureReceivedDelegate(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo);
        public delegate void OnWebBrowserFrameFeatureReceivedDelegate(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo);
        public delegate void OnVNCFrameFeatureReceivedDelegate(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo);
        public delegate void OnWebPageFrameFeatureReceivedDelegate(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo);
        public delegate void OnJobFrameFeatureReceivedDelegate(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo);
        public delegate void OnDFTStatusFrameFeatureReceivedDelegate(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo);
        public delegate void OnPolygonDataFrameFeatureReceivedDelegate(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo);
        public delegate void OnTankFrameFeatureReceivedDelegate(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo);

        private readonly OnDFTFrameFeatureReceivedDelegate onDFT;
        private readonly OnWebBrowserFrameFeatureReceivedDelegate onWebBrowser;
        private readonly OnVNCFrameFeatureReceivedDelegate onVNC;
        private readonly OnWebPageFrameFeatureReceivedDelegate onWebPage;
        private readonly OnJobFrameFeatureReceivedDelegate onJob;
        private readonly OnDFTStatusFrameFeatureReceivedDelegate onDFTStatus;
        private readonly OnPolygonDataFrameFeatureReceivedDelegate onPolygonData;
        private readonly OnTankFrameFeatureReceivedDelegate onTank;

        internal FeatureListenerBot(FeatureListenerBotConfig config, string deviceID,
            OnDFTFrameFeatureReceivedDelegate onDFT, OnWebBrowserFrameFeatureReceivedDelegate onWebBrowser,
            OnVNCFrameFeatureReceivedDelegate onVNC, OnWebPageFrameFeatureReceivedDelegate onWebPage,
            OnJobFrameFeatureReceivedDelegate onJob, OnDFTStatusFrameFeatureReceivedDelegate onDFTStatus,
            OnPolygonDataFrameFeatureReceivedDelegate onPolygonData, OnTankFrameFeatureReceivedDelegate onTank,
            string password, MaxConnectionAttemptsReachedDelegate onMaxAttempts)
            : base(config, null, deviceID, password, onMaxAttempts)
        {
            this.onDFT = onDFT;
            this.onWebBrowser = onWebBrowser;
            this.onVNC = onVNC;
            this.onWebPage = onWebPage;
            this.onJob = onJob;
            this.onDFTStatus = onDFTStatus;
            this.onPolygonData = onPolygonData;
            this.onTank = onTank;
        }

        public void StartListening() { Connect(); }
        public void StopListening() { Disconnect(); }

        protected override void Poll()
        {
            foreach (string path in Incoming("features"))
            {
                FrameFeature frame = Frame.Load<FrameFeature>(path);
                File.Delete(path);
                string replyTo = frame.QueueName;
                switch (frame.FeatureType)
                {
                    case "DFT": onDFT(this, frame, replyTo); break;
                    case "WebBrowser": onWebBrowser(this, frame, replyTo); break;
                    case "VNC": onVNC(this, frame, replyTo); break;
                    case "WebPage": onWebPage(this, frame, replyTo); break;
                    case "Job": onJob(this, frame, replyTo); break;
                    case "DFTStatus": onDFTStatus(this, frame, replyTo); break;
                    case "PolygonData": onPolygonData(this, frame, replyTo); break;
                    case "Tank": onTank(this, frame, replyTo); break;
                    default: Console.Error.WriteLine("FeatureListenerBot: unknown feature " + frame.FeatureType); break;
                }
            }
        }
    }

    public static class FeatureListenerBotFactory
    {
        public static FeatureListenerBot CreateForFieldDevice(FeatureListenerBotConfig config, string deviceID,
            FeatureListenerBot.OnDFTFrameFeatureReceivedDelegate onDFT, FeatureListenerBot.OnWebBrowserFrameFeatureReceivedDelegate onWebBrowser,
            FeatureListenerBot.OnVNCFrameFeatureReceivedDelegate onVNC, FeatureListenerBot.OnWebPageFrameFeatureReceivedDelegate onWebPage,
            FeatureListenerBot.OnJobFrameFeatureReceivedDelegate onJob, FeatureListenerBot.OnDFTStatusFrameFeatureReceivedDelegate onDFTStatus,
            FeatureListenerBot.OnPolygonDataFrameFeatureReceivedDelegate onPolygonData, FeatureListenerBot.OnTankFrameFeatureReceivedDelegate onTank,
            string password, AutoConnection.MaxConnectionAttemptsReachedDelegate onMaxAttempts)
        {
            return new FeatureListenerBot(config, deviceID, onDFT, onWebBrowser, onVNC, onWebPage, onJob, onDFTStatus, onPolygonData, onTank, password, onMaxAttempts);
        }
    }
}
