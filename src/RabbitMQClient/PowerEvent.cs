/*
 * Keeps one shared instance that drives a power-state sender bot on wireless-capable devices. The
 * first Start builds the bot through the factory, starts its power-state sending and sends a
 * power-on event. Once the bot is built, later Start calls only resend power-on. Stop sends
 * power-off and drops the bot, so the next Start builds a fresh one. The initialized flag is the
 * state every call checks, and the bot's callbacks either log a sent frame or throw when
 * connection attempts run out.
 */
using System;
using Slingshot.HighAvailabilityMessaging.Bots;
using Slingshot.HighAvailabilityMessaging.Bots.Config;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;
using Slingshot.HighAvailabilityMessaging.Utilities;


namespace TransportManager.RabbitMQClient
{
    public sealed class PowerEvent
    {
        #region Instance Fields
        /// <summary>
        /// Null until the first Start on a wireless-capable device, and null again after Stop.
        /// </summary>
        private PowerSenderBot powerSender;
        private readonly PowerSenderBotConfig powerSenderConfig;
        private bool initialized;
        private TMLog log = TMLog.Logger;

        /// <summary>
        /// Created once when the class is initialized; with the private constructor this is the
        /// only instance, reached through thisPowerEvent.
        /// </summary>
        private static readonly PowerEvent powerEvent = new PowerEvent();
        #endregion

        #region hidden constructors
        private PowerEvent()
        {
            initialized = false;
            powerSender = null;
            powerSenderConfig = new PowerSenderBotConfig(BotConfig.allConfiguration);
        }
        #endregion

        #region public properties
        public static PowerEvent thisPowerEvent
        {
            get
            {
                return powerEvent;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// OnPowerSent event handler - called if the power off frame is sent successfully
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="powerEvent"></param>
        /// <param name="replyTo"></param>

        private void OnPowerSent(
            PowerSenderBot caller,
            FrameEventPowerOff powerEvent,
            string replyTo)
        {
            String From = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            log.Write(MessageHeader.TEST, "Transport manager received power sent handler, originated: " + powerEvent.Originated.ToString(), From);
        }

        private void MaxConnectionAttemptsReachedHandler(
            AutoConnection sender)
        {
            string From = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            log.Write(MessageHeader.ERROR, "PowerEvent: Max attempt reached", From);
            log.Write(MessageHeader.ERROR, sender.ToString(), From);
            // Both log lines are written before the exception leaves this handler for whatever
            // invoked it.
            throw new Exception("max connection reached for PowerEvent");
        }
        #endregion

        #region Methods
        /// <summary>
        /// Start Power Event Service
        /// </summary>
        public void Start()
        {
            // When WirelessCapable returns false, neither branch runs, so Start does nothing on
            // such devices.
            if (!initialized && GalviVia.GlobalInfo.WirelessCapable())
            {
                powerSender = PowerSenderBotFactory.Create(
                    BotConfig.powerSenderConfig,
                    OnPowerSent,
                    GalviVia.GlobalInfo.settings.DeviceID,
                    GalviVia.GlobalInfo.settings.EverestCode,
                    MaxConnectionAttemptsReachedHandler);

                powerSender.StartSendingPowerState();
                powerSender.SendEventPowerOn();
                // Set only after creation and both sends return; if any of them throws, the flag
                // stays false and the next Start builds the bot again.
                initialized = true;
            }
            else if (initialized && GalviVia.GlobalInfo.WirelessCapable())
            {
                powerSender.SendEventPowerOn();
            }
        }

        /// <summary>
        /// Stop Power Event Service
        /// </summary>
        public void Stop()
        {
            // Does nothing unless Start has built the bot on a wireless-capable device; a second
            // Stop finds initialized false and returns.
            if (GalviVia.GlobalInfo.WirelessCapable() && initialized)
            {
                if (powerSender != null)
                    powerSender.SendEventPowerOff();

                initialized = false;
                // Dropping the reference makes a later Start go through the factory again instead
                // of reusing this bot.
                powerSender = null;
            }
        }
        #endregion
    }
}
