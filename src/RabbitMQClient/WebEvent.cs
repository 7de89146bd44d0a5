/*
 * Keeps one shared instance that runs a web-page listener bot on wireless-capable devices. A
 * feature frame must be stored through Feature before Start, because Start hands it to the factory
 * when it builds the listener. Each received page is logged and then passed to
 * EventGlobal.SendEverestMessage as a WEB_URL event, carrying the page's URL and priority. Start
 * builds and starts the listener once. Stop stops and clears it whatever the device type, so the
 * next Start builds a new one.
 */
using System;
using Slingshot.HighAvailabilityMessaging.Bots;
using Slingshot.HighAvailabilityMessaging.Bots.Config;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;
using Slingshot.HighAvailabilityMessaging.Utilities;

namespace TransportManager.RabbitMQClient
{
    public sealed class WebEvent
    {
        #region Instance Fields
        private bool initialized;
        private WebPageListenerBot webPageListenerBot;
        private readonly WebPageBotConfig webPageBotConfig;
        private FrameFeature featureFrame;

        private static readonly WebEvent webEvent = new WebEvent();
        private static TMLog log = TMLog.Logger;
        #endregion

        #region constructors
        private WebEvent()
        {
            initialized = false;
            webPageListenerBot = null;
            webPageBotConfig = new WebPageBotConfig(BotConfig.allConfiguration);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Write-only; the frame is read only when Start builds a listener, so changing it while
        /// running has no effect until Stop and then Start.
        /// </summary>
        public FrameFeature Feature
        {
            set { featureFrame = value; }
        }
        /// <summary>
        /// Members are sent as text through ToString, so WEB_URL goes out as "WEB_URL"; renaming a
        /// member changes the message.
        /// </summary>
        public enum EventType { JOB_URL, WEB_URL };

        public static WebEvent thisWebEvent
        {
            get
            {
                return webEvent;
            }
        }
        #endregion

        #region Event Handlers

        private void WebPageReceivedHandler(
            WebPageListenerBot sender,
            FrameEventWebPage webPageFrame,
            string replyTo)
        {
            String From = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            log.Write(MessageHeader.TEST, "Event Type -  " + webPageFrame.EventType.ToString(), From);
            log.Write(MessageHeader.TEST, "Priority -  " + webPageFrame.Priority.ToString(), From);
            log.Write(MessageHeader.TEST, "URL -  " + webPageFrame.URL, From);
            log.Write(MessageHeader.TEST, "From -  " + replyTo, From);

            // The priority is also sent as its ToString text, after the four log lines above.
            EventGlobal.SendEverestMessage(WebEvent.EventType.WEB_URL.ToString(), webPageFrame.URL, webPageFrame.Priority.ToString());
        }

        private void MaxConnectionAttemptsReachedHandler(
            AutoConnection sender)
        {
            string From = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            log.Write(MessageHeader.ERROR, "WebEvent: Max attempt reached", From);
            log.Write(MessageHeader.ERROR, sender.ToString(), From);
            // The exception is thrown out of this handler only after both log lines are written.
            throw new Exception("max connection reached for WebEvent");
        }
        #endregion

        #region Methods
        public void Start()
        {
            // Once initialized, further Start calls do nothing until Stop resets the flag.
            if (!initialized && GalviVia.GlobalInfo.WirelessCapable())
            {
                webPageListenerBot = WebPageListenerBotFactory.Create(
                webPageBotConfig, featureFrame, WebPageReceivedHandler,
                GalviVia.GlobalInfo.settings.DeviceID,
                GalviVia.GlobalInfo.settings.EverestCode,
                MaxConnectionAttemptsReachedHandler);

                webPageListenerBot.StartReceivingWebPages();
                initialized = true;
            }
        }
        /// <summary>
        /// Stop Bot
        /// </summary>
        public void Stop()
        {
            // The null check lets Stop run before any Start or twice in a row; unlike Start, it
            // does not check WirelessCapable.
            if (webPageListenerBot != null)
                webPageListenerBot.StopReceivingWebPages();
            initialized = false;
            webPageListenerBot = null;
        }
        #endregion
    }
}
