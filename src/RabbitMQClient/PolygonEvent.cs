/*
 * Acts as the single process-wide sender that forwards polygon data to a messaging bot. Start
 * builds the bot once, only on a wireless-capable device, using the frame set through Feature and
 * the device ID and code from settings. SendPolygonData turns each polygon's four vertices into
 * GPS points and passes them on, but only while started. Stop halts the bot and returns the
 * instance to its unstarted state, so Start can run again. Sends and Stop share one static lock;
 * Start does not take it.
 */
using System;
using Slingshot.HighAvailabilityMessaging.Bots;
using Slingshot.HighAvailabilityMessaging.Bots.Config;
using Slingshot.HighAvailabilityMessaging.MessagingTypes;
using Slingshot.HighAvailabilityMessaging.Utilities;

namespace TransportManager.RabbitMQClient
{
        public sealed class PolygonEvent
        {
                /// <summary>
                /// This is the only instance, created when the class is first used. Callers reach
                /// it through thisPolygonEvent because the constructor is private.
                /// </summary>
                private static readonly PolygonEvent polygonEvent = new PolygonEvent();
                /// <summary>
                /// True only between a successful Start and the next Stop; it gates both Start and
                /// SendPolygonData.
                /// </summary>
                private bool initialized;
                private PolygonSenderBot polygonSenderBot;
                private readonly PolygonBotConfig polygonBotConfig;
                /// <summary>
                /// Passed to the bot factory in Start, so it must be assigned through Feature
                /// beforehand. Assigning it later does not reach a bot that has already been
                /// created.
                /// </summary>
                private FrameFeature featureFrame;
                private static object locker = new object();
                
                public FrameFeature Feature
                {
                    set { featureFrame = value; }
                }

                private TMLog log = TMLog.Logger;

                private PolygonEvent()
                {
                        initialized = false;
                        polygonSenderBot = null;
                        // The config is built once from the shared bot configuration and is handed
                        // to the factory on every Start.
                        polygonBotConfig = new PolygonBotConfig(BotConfig.allConfiguration);
                
                }

                public static PolygonEvent thisPolygonEvent
                {
                    get { return polygonEvent; }
                }

                private void PolygonSentHandler(PolygonSenderBot sender, FramePolygonData polygonFrame, string replyTo)
                {
                }

                /// <summary>
                /// Logs the failure and the connection's description, then throws, so the error
                /// propagates out of whatever code raises this callback.
                /// </summary>
                private void MaxConnectionAttemptsReachedHandler(AutoConnection sender)
                {
                    string funcName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                    log.Write(MessageHeader.ERROR, "PolygonEvent: Max attempt reached", funcName);
                    log.Write(MessageHeader.ERROR, sender.ToString(), funcName);

                    throw new Exception("max connection reached for PolygonEvent");
                }

                public void Start()
                {
                        // Calling Start again while started does nothing. On a device without
                        // wireless capability it also does nothing, and later sends are dropped.
                        if (!initialized && GalviVia.GlobalInfo.WirelessCapable())
                        {
                                polygonSenderBot = PolygonSenderBotFactory.Create(
                                                polygonBotConfig,
                                                featureFrame,
                                                PolygonSentHandler,
                                                GalviVia.GlobalInfo.settings.DeviceID,
                                                GalviVia.GlobalInfo.settings.EverestCode,
                                                MaxConnectionAttemptsReachedHandler);
                                polygonSenderBot.StartSendingPolygons();
                                // Marked started only after StartSendingPolygons returns. If
                                // creation or start throws, initialized stays false and Start can
                                // be retried.
                                initialized = true;
                        }
                }

                public void Stop()
                {
                        lock (locker)
                        {
                                if (polygonSenderBot != null)
                                        polygonSenderBot.StopSendingPolygons();
                                // Clearing both fields lets a later Start create a fresh bot.
                                initialized = false;
                                polygonSenderBot = null;
                        }
                }

                /// <summary>
                /// Data is dropped silently until Start has succeeded. The lock serializes sends,
                /// and Stop takes it too, so it can't null the bot while a send is in progress.
                /// </summary>
                public void SendPolygonData(Polygon.PolygonData input)
                {
                        lock (locker)
                        {
                                if (initialized)
                                {
                                        GPSPoint point0 = new GPSPoint(input.vertices0.latitude,
                                                        input.vertices0.longitude);
                                        GPSPoint point1 = new GPSPoint(input.vertices1.latitude,
                                                        input.vertices1.longitude);
                                        GPSPoint point2 = new GPSPoint(input.vertices2.latitude,
                                                        input.vertices2.longitude);
                                        GPSPoint point3 = new GPSPoint(input.vertices3.latitude,
                                                        input.vertices3.longitude);

                                        // point0 is passed again as the fifth point, so the bot
                                        // receives a closed ring whose first and last vertices are
                                        // the same.
                                        polygonSenderBot.SendPolygon(point0, point1, point2, point3, point0, input.actualRate, input.targetRate, input.cog, input.sog, input.altitude, input.productNumber, input.polygonID);
                                }
                        }
                }
        }
}
