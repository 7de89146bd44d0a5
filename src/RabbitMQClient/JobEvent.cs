/*
 * Wraps one JobSenderBot in a singleton that turns job start, pause, resume and end notifications
 * into messages keyed by a shared job Guid. Start builds the bot from the config, the current
 * feature frame and the saved device credentials, once and only when wireless capable. Stop ends
 * sending and drops the bot so the next Start builds a new one. SendEvent does nothing until Start
 * has succeeded.
 */
using System;
using System.Reflection;
using Slingshot.HighAvailabilityMessaging.Bots.Config;
using Slingshot.HighAvailabilityMessaging.Bots;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;
using Slingshot.HighAvailabilityMessaging.Utilities;

namespace TransportManager.RabbitMQClient
{
    public sealed class JobEvent
    {
        #region Constant Variables

        #endregion

        #region Private Variables

        private bool initialized;
        private JobSenderBot jobSenderBot;
        private readonly JobBotConfig jobBotConfig;
        /// <summary>
        /// Read only when Start creates the bot, so a frame set later reaches the bot only after a
        /// Stop and Start.
        /// </summary>
        private FrameFeature featureFrame;

        #endregion

        #region Public Variables
        
        public FrameFeature Feature
        {
            set { featureFrame = value; }
        }
        
        #endregion

        #region Debug Logging

        private TMLog log = TMLog.Logger;

        #endregion

        public enum EventType
        {
            JOB_START,
            JOB_PAUSE,
            JOB_RESUME,
            JOB_END
        }

        /// <summary>
        /// The config is built once when the singleton is created and never replaced.
        /// </summary>
        private JobEvent()
        {
            initialized = false;
            jobSenderBot = null;

            jobBotConfig = new JobBotConfig(BotConfig.allConfiguration);
        }

        private static readonly JobEvent jobEvent = new JobEvent();

        public static JobEvent thisJobEvent
        {
            get { return jobEvent; }
        }

        private void JobSentHandler(JobSenderBot sender, Slingshot.HighAvailabilityMessaging.MessagingTypes.FrameEvent jobFrame, string replyTo)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            log.Write(MessageHeader.TEST, "Transport manager received job sent handler, originated: " + jobFrame.Originated.ToString(), methodName);
        }

        /// <summary>
        /// The exception is thrown back into whatever code invokes this delegate.
        /// </summary>
        private void MaxConnectionAttemptsReachedHandler(AutoConnection sender)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            log.Write(MessageHeader.ERROR, "JobEvent: Max attempt reached", methodName);
            log.Write(MessageHeader.ERROR, sender.ToString(), methodName);
            throw new Exception("max connection reached for JobEvent");
        }

        public void Start()
        {
            // The initialized guard keeps a second Start from creating another bot.
            if (!initialized && GalviVia.GlobalInfo.WirelessCapable())
            {

                jobSenderBot = JobSenderBotFactory.Create(jobBotConfig, featureFrame,
                     new JobSenderBot.OnJobSentDelegate(JobSentHandler),
                     GalviVia.GlobalInfo.settings.DeviceID, GalviVia.GlobalInfo.settings.EverestCode,
                     new AutoConnection.MaxConnectionAttemptsReachedDelegate(MaxConnectionAttemptsReachedHandler));

                // start sending job events to the dispatch server
                jobSenderBot.StartSendingJobs();

                // This is set only after StartSendingJobs returns, so a throwing Create or start
                // leaves the event uninitialized.
                initialized = true;
            }
        }

        public void Stop()
        {
            // shut down jobsender from sending job events
            if (jobSenderBot != null) jobSenderBot.StopSendingJobs();

            initialized = false;
            jobSenderBot = null;
        }

        public void SendEvent(EventType eventType)
        {
            // send job start, pause, resume, end message
            if (initialized)
            {
                switch (eventType)
                {
                    case EventType.JOB_START:
                        // reset mission guid to start a new mission
                        EventGlobal.activeJobGuid = Guid.NewGuid();

                        jobSenderBot.SendJobStart(EventGlobal.activeJobGuid);
                        break;
                    case EventType.JOB_PAUSE:
                        jobSenderBot.SendJobPause(EventGlobal.activeJobGuid);
                        break;
                    case EventType.JOB_RESUME:
                        jobSenderBot.SendJobResume(EventGlobal.activeJobGuid);
                        break;
                    case EventType.JOB_END:
                        jobSenderBot.SendJobStop(EventGlobal.activeJobGuid);

                        // After the end message the Guid is cleared, so a pause sent before the
                        // next start carries Guid.Empty.
                        EventGlobal.activeJobGuid = Guid.Empty;
                        break;
                }
            }
        }
    }
}
