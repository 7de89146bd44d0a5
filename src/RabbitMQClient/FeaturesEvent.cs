/*
 * Receives feature on/off frames from the slingshot messaging bot and starts or stops the matching
 * local services. A single instance, created by the type initializer and reached through
 * thisFeatureEvent, builds a FeatureListenerBot in Start, giving it one delegate per feature type,
 * and tears it down in Stop. Each handler first logs the frame through LogFeatureFrame, which
 * marks slingshot activated, clears status bit NOT_REGISTERED and posts to zulu. The handler then
 * toggles its service and EventGlobal flag and, for most features, the features record. The DFT
 * sender, listener and status handlers share FileTransfer.thisTransfer, so the latest active frame
 * among them decides its Feature and ReplyTo.
 */
using System;
using Slingshot.HighAvailabilityMessaging.Bots;
using Slingshot.HighAvailabilityMessaging.Bots.Config;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;

namespace TransportManager.RabbitMQClient
{
    public sealed class FeaturesEvent
    {
        #region private/public data members

        /// <summary>
        /// Null until Start builds the bot, and null again after Stop, so its value shows whether a
        /// bot exists.
        /// </summary>
        private FeatureListenerBot featureListenerBot;
        private readonly FeatureListenerBotConfig featureBotConfig;
        /// <summary>
        /// Guards Start against building a second bot while one is listening; Stop clears it so
        /// that a later Start can build a fresh one.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// returns true if object has already been intialized, false otherwise
        /// </summary>
        public bool Initialized { get { return this.initialized; } }

        /// <summary>
        /// osw log
        /// </summary>
        TMLog log = TMLog.Logger;

        /// <summary>
        /// interface to zulu
        /// </summary>
        MessagingManager zulu = new MessagingManager(TargetApp.zulu);
        #endregion

        #region ctor
        /// <summary>
        /// Private so that featureEvent stays the only instance; instance field initializers for
        /// log and zulu run before this body.
        /// </summary>
        private FeaturesEvent()
        {
            //initialize variables
            this.initialized = false;
            this.featureListenerBot = null;

            // Readonly and built once here, so every bot that Start creates after a Stop reuses
            // this same configuration.
            this.featureBotConfig = new FeatureListenerBotConfig(BotConfig.allConfiguration);
        }
        #endregion

        #region public properties
        /// <summary>
        /// retrieves instance of FeaturesEvent class
        /// </summary>
        public static FeaturesEvent thisFeatureEvent
        {
            // Returns the one instance made at type initialization; it always exists, but it does
            // no listening until Start is called.
            get { return FeaturesEvent.featureEvent; }
        }
        #endregion


        #region feature event receivers

        /// <summary>
        /// feature event for dft frame
        /// </summary>
        /// <param name="sender">bot object that called this delegate</param>
        /// <param name="featureFrame">feature information</param>
        /// <param name="replyTo">return routing key</param>
        void OnDFTFrameFeatureReceived(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo)
        {
            // Frame 0 of a new stack trace is the current method, so this yields the handler's own
            // name as the log source. The same name is passed to LogFeatureFrame, so the frame
            // details are logged under the handler's name.
            string methodName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.STATUS, "Enter", methodName);

            // log slingshot information
            LogFeatureFrame(featureFrame, methodName);

            // Only the two wireless listen roles are handled; a frame with any other role type is
            // logged by LogFeatureFrame but starts or stops nothing.
            if (featureFrame.Active)
            {
                switch (featureFrame.FeatureRoleType)
                {
                    // The frame and reply routing key are stored on the shared transfer object
                    // before StartSender is called. Only this sender case updates the DFT entry in
                    // the features record; the listener cases leave it unchanged.
                    case BotRoleType.WirelessListenSender:
                        log.Write(MessageHeader.STATUS, "start DFT sender", methodName);
                        FileTransfer.thisTransfer.Feature = featureFrame;
                        FileTransfer.thisTransfer.ReplyTo = replyTo;

                        // flag slingshot service as started
                        EventGlobal.DFTSenderEnabled = true;

                        // starts transport manager
                        FileTransfer.thisTransfer.StartSender();

                        // update features
                        GalviVia.GlobalInfo.features.UpdateFeatures(Features.FeatureType.DFT, featureFrame.Active);
                        break;
                    // Mirrors the sender case but calls StartListener. It does not touch the
                    // features record, so the DFT feature state follows the sender role alone.
                    case BotRoleType.WirelessListenReceiver:
                        log.Write(MessageHeader.STATUS, "start DFT listener", methodName);
                        FileTransfer.thisTransfer.Feature = featureFrame;
                        FileTransfer.thisTransfer.ReplyTo = replyTo;

                        // flag slingshot service as started
                        EventGlobal.DFTListenerEnabled = true;

                        // starts transportmanager service
                        FileTransfer.thisTransfer.StartListener();
                        break;
                }
            }
            else
            {
                switch (featureFrame.FeatureRoleType)
                {
                    // On stop the service is halted first and only then is its flag cleared, so
                    // the flag stays true while StopSender runs.
                    case BotRoleType.WirelessListenSender:
                        log.Write(MessageHeader.STATUS, "stop DFT sender", methodName);
                        FileTransfer.thisTransfer.StopSender();
                         
                        // flag slingshot service as stopped
                        EventGlobal.DFTSenderEnabled = false;

                        // update features
                        GalviVia.GlobalInfo.features.UpdateFeatures(Features.FeatureType.DFT, featureFrame.Active);
                        break;
                    case BotRoleType.WirelessListenReceiver:
                        log.Write(MessageHeader.STATUS, "stop DFT listener", methodName);
                        FileTransfer.thisTransfer.StopListener();

                        // flag slingshot service as stopped
                        EventGlobal.DFTListenerEnabled = false;
                        break;
                }

            }

            log.Write(MessageHeader.STATUS, "Exit", methodName);

        }

        /// <summary>
        /// Web browser and VNC share status bit NOT_REGISTERED; whichever handler runs last
        /// decides that bit.
        /// </summary>
        void OnWebBrowserFrameFeatureReceived(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo)
        {
            string methodName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.STATUS, "Enter", methodName);

            // log slingshot information
            LogFeatureFrame(featureFrame, methodName);

            // set web browser enabled
            EventGlobal.WebBrowserEnabled = featureFrame.Active;

            // set status
            GalviVia.GlobalInfo.flags.SetStatus(!EventGlobal.WebBrowserEnabled, (int)STATUS_FLAGS.NOT_REGISTERED);

            // update features  
            GalviVia.GlobalInfo.features.UpdateFeatures(Features.FeatureType.WEB, featureFrame.Active);

            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        /// <summary>
        /// Like the web browser handler, this writes the shared NOT_REGISTERED bit as the inverse
        /// of the frame's Active value. Because LogFeatureFrame has just cleared that bit, an
        /// inactive frame clears it and then sets it again. SetStatus posts only when the value
        /// changes, so with the bit set beforehand this gives two status posts, and with it clear
        /// it gives one.
        /// </summary>
        void OnVNCFrameFeatureReceived(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo)
        {
            string methodName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.STATUS, "Enter", methodName);

            // log slingshot information
            LogFeatureFrame(featureFrame, methodName);

            // set vnc enabled
            EventGlobal.VNCEnabled = featureFrame.Active;

            // set status
            GalviVia.GlobalInfo.flags.SetStatus(!EventGlobal.VNCEnabled, (int)STATUS_FLAGS.NOT_REGISTERED);

            // update features
            GalviVia.GlobalInfo.features.UpdateFeatures(Features.FeatureType.VNC, featureFrame.Active);

            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        void OnWebPageFrameFeatureReceived(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo)
        {
            string methodName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.STATUS, "Enter", methodName);

            // log slingshot information
            LogFeatureFrame(featureFrame, methodName);

            // On start the flag is raised before WebEvent.Start, and on stop it is cleared after
            // WebEvent.Stop, so the flag is true for the whole time the listener runs.
            if (featureFrame.Active)
            {
                log.Write(MessageHeader.STATUS, "start WEB page listener", methodName);
                EventGlobal.WebPageEnabled = true;
                // The frame is stored on the shared WebEvent instance before Start is called, as
                // the DFT handler does with the transfer object.
                WebEvent.thisWebEvent.Feature = featureFrame;
                WebEvent.thisWebEvent.Start();
            }
            else
            {
                log.Write(MessageHeader.STATUS, "stop WEB page listener", methodName);
                WebEvent.thisWebEvent.Stop();
                EventGlobal.WebPageEnabled = false; 
            }

            // update features
            GalviVia.GlobalInfo.features.UpdateFeatures(Features.FeatureType.WEB_EVENT, featureFrame.Active);

            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        /// <summary>
        /// Follows the same pattern as the web page handler: flag up before Start, flag down after
        /// Stop. The JOB_EVENT feature entry is updated in both branches.
        /// </summary>
        void OnJobFrameFeatureReceived(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo)
        {
            string methodName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.STATUS, "Enter", methodName);

            // log slingshot information
            LogFeatureFrame(featureFrame, methodName);

            if (featureFrame.Active)
            {
                log.Write(MessageHeader.STATUS, "start JOB sender", methodName);
                EventGlobal.JobEnabled = true;
                JobEvent.thisJobEvent.Feature = featureFrame;
                JobEvent.thisJobEvent.Start();
            }
            else
            {
                log.Write(MessageHeader.STATUS, "stop JOB sender", methodName);
                JobEvent.thisJobEvent.Stop();
                EventGlobal.JobEnabled = false;
            }

            // update features
            GalviVia.GlobalInfo.features.UpdateFeatures(Features.FeatureType.JOB_EVENT, featureFrame.Active);

            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        /// <summary>
        /// receives dft status update request
        /// </summary>
        /// <param name="caller">dft status frame object</param>
        /// <param name="featureFrame">frame containing enable/disable</param>
        /// <param name="replyTo">reply back routeing key</param>
        void OnDFTStatusFrameFeatureReceived(FeatureListenerBot caller, FrameFeature featureFrame, string replyTo)
        {
            
            string methodName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.STATUS, "Enter", methodName);

            // log slingshot information
            LogFeatureFrame(featureFrame, methodName);

            // This handler never updates the features record. Unlike the others, its stop branch
            // clears the flag before StopStatusSender runs.
            if (featureFrame.Active)
            {
                log.Write(MessageHeader.STATUS, "start DFT status sender", methodName);
                // It writes the same Feature and ReplyTo as the DFT sender and listener, so
                // starting status updates replaces whatever those handlers stored.
                FileTransfer.thisTransfer.Feature = featureFrame;
                FileTransfer.thisTransfer.ReplyTo = replyTo;

                // flag slingshot service as started
                EventGlobal.DFTStatusEnabled = true;

                // start transport manager status update
                FileTransfer.thisTransfer.StartStatusSender();
            }
            else
            {
                log.Write(MessageHeader.STATUS, "stop DFT status sender", methodName);
                // flag slingshot service as stopped
                EventGlobal.DFTStatusEnabled = false;

                FileTransfer.thisTransfer.StopStatusSender();
            }

            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        void OnPolygonFrameFeatureReceived(FeatureListenerBot caller, FrameFeature featureFrame, string replyTo)
        {
            string methodName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.STATUS, "Enter", methodName);

            // log slingshot information
            LogFeatureFrame(featureFrame, methodName);

            // Polygon frames drive the RTDR flag and the RTDR_EVENT feature entry. The flag is
            // raised before Start and cleared after Stop.
            if (featureFrame.Active)
            {
                log.Write(MessageHeader.STATUS, "start polygon sender", methodName);
                EventGlobal.RTDREnabled = true;
                PolygonEvent.thisPolygonEvent.Feature = featureFrame;
                PolygonEvent.thisPolygonEvent.Start();
            }
            else
            {
                log.Write(MessageHeader.STATUS, "stop polygon sender", methodName);
                PolygonEvent.thisPolygonEvent.Stop();
                EventGlobal.RTDREnabled = false;
            }

            // update features
            GalviVia.GlobalInfo.features.UpdateFeatures(Features.FeatureType.RTDR_EVENT, featureFrame.Active);

            log.Write(MessageHeader.STATUS, "Exit", methodName);
        }

        void OnTankFrameFeatureReceived(FeatureListenerBot sender, FrameFeature featureFrame, string replyTo)
        {

        }

        /// <summary>
        /// log feature frame information
        /// </summary>
        /// <param name="featureFrame">feature frame containing values</param>
        /// <param name="methodName">name of method on stack</param>
        void LogFeatureFrame(FrameFeature featureFrame, string methodName)
        {
            // Every handler calls this first, so any frame, even a stop request, marks slingshot
            // activated and clears status bit NOT_REGISTERED before the handler sets that bit
            // again.
            log.Write(MessageHeader.TEST, "Active - " + featureFrame.Active.ToString(), methodName);
            // Each field of the frame is written as a separate TEST log line, and every line is
            // tagged with the caller's method name.
            log.Write(MessageHeader.TEST, "Device ID - " + featureFrame.DeviceName, methodName);
            log.Write(MessageHeader.TEST, "feature type - " + featureFrame.FeatureType, methodName);
            log.Write(MessageHeader.TEST, "feature roll - " + featureFrame.FeatureRoleType, methodName);
            log.Write(MessageHeader.TEST, "exchange - " + featureFrame.ExchangeName, methodName);
            log.Write(MessageHeader.TEST, "host name - " + featureFrame.Hostname, methodName);
            log.Write(MessageHeader.TEST, "port - " + featureFrame.Port, methodName);
            log.Write(MessageHeader.TEST, "queue name - " + featureFrame.QueueName, methodName);
            log.Write(MessageHeader.TEST, "topic - " + featureFrame.Topic, methodName);
            log.Write(MessageHeader.TEST, "virtual host - " + featureFrame.VirtualHost, methodName);

            // set slingshot flag
            GalviVia.GlobalInfo.slingshotActivated = true;

            // update status
            GalviVia.GlobalInfo.flags.SetStatus(false, (int)STATUS_FLAGS.NOT_REGISTERED);

            // send status update to main form
            zulu.PostMsg(44561u);
        }

        /// <summary>
        /// event handler when a auto connect hits its max connection attempt
        /// </summary>
        /// <param name="sender">object that called delegate</param>
        void MaxConnectionAttemptsReachedHandler(Slingshot.HighAvailabilityMessaging.Utilities.AutoConnection sender)
        {
            string methodName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            // Logs the auto-connection object that gave up, then throws, so the failure leaves
            // this delegate call as an exception instead of a normal return.
            log.Write(MessageHeader.ERROR, "FeaturesEvent: Max attempt reached", methodName);
            log.Write(MessageHeader.ERROR, sender.ToString(), methodName);
            throw new Exception("max connection reached for FeaturesEvent");
        }

        #endregion

        #region public methods


        
        /// <summary>
        /// starts slingshot service
        /// </summary>
        public void Start()
        {
            // WirelessCapable requires a non-null DeviceID and EverestCode and a connected
            // ethernet link. If any is missing, Start does nothing and stays uninitialized, so a
            // later call can try again.
            if (!this.initialized && GalviVia.GlobalInfo.WirelessCapable())
            {
                // The delegates are passed in the factory's parameter order, one per feature type.
                // The device ID and EverestCode come from the shared settings.
                this.featureListenerBot = FeatureListenerBotFactory.CreateForFieldDevice(
                    this.featureBotConfig,
                    GalviVia.GlobalInfo.settings.DeviceID,
                    new FeatureListenerBot.OnDFTFrameFeatureReceivedDelegate(OnDFTFrameFeatureReceived),
                    new FeatureListenerBot.OnWebBrowserFrameFeatureReceivedDelegate(OnWebBrowserFrameFeatureReceived),
                    new FeatureListenerBot.OnVNCFrameFeatureReceivedDelegate(OnVNCFrameFeatureReceived),
                    new FeatureListenerBot.OnWebPageFrameFeatureReceivedDelegate(OnWebPageFrameFeatureReceived),
                    new FeatureListenerBot.OnJobFrameFeatureReceivedDelegate(OnJobFrameFeatureReceived),
                    new FeatureListenerBot.OnDFTStatusFrameFeatureReceivedDelegate(OnDFTStatusFrameFeatureReceived),
                    new FeatureListenerBot.OnPolygonDataFrameFeatureReceivedDelegate(OnPolygonFrameFeatureReceived),
                    new FeatureListenerBot.OnTankFrameFeatureReceivedDelegate(OnTankFrameFeatureReceived),
                    GalviVia.GlobalInfo.settings.EverestCode,
                    new Slingshot.HighAvailabilityMessaging.Utilities.AutoConnection.MaxConnectionAttemptsReachedDelegate(MaxConnectionAttemptsReachedHandler));
                // Initialized is set only after StartListening returns, so if that call throws, a
                // later Start builds a new bot.
                this.featureListenerBot.StartListening();
                this.initialized = true;
            }
        }

        /// <summary>
        /// stops slingshot service
        /// </summary>
        public void Stop()
        {
            // Stop can be called before Start; with no bot it only resets the two fields.
            if (this.featureListenerBot != null)
                this.featureListenerBot.StopListening();
            this.initialized = false;
            this.featureListenerBot = null;
        }

        #endregion
        /// <summary>
        /// The single instance, created when the type is initialized and returned by
        /// thisFeatureEvent.
        /// </summary>
        private static readonly FeaturesEvent featureEvent = new FeaturesEvent();
    }
}
