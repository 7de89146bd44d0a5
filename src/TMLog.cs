/*
 * Wraps one log4net logger named TransportManager behind a singleton and turns each call into a
 * 'TYPE: message: function' record. ERROR records go to Error; MESSAGE, STATUS and TRANSFER go to
 * Info; every other header, including unlisted ones, goes to Debug. When debug mode is on and a
 * debug form exists, the same record is also shown on that form.
 */
using System;
using log4net;
using GalviVia;

namespace TransportManager
{
    public sealed class TMLog
    {
        private TMLog()
        {
        }

        public static TMLog Logger
        {
            get
            {
                return logger;
            }
        }

        /// <summary>
        /// Created once, when the class is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly TMLog logger = new TMLog();
        private static readonly log4net.ILog log =
            LogManager.GetLogger("TransportManager");

        /// <summary>
        /// Makes formatting, logging and the debug-form call a single step, so concurrent callers
        /// produce whole records one at a time, in the order they take the lock.
        /// </summary>
        static object locker = new object();
  
        public void Write(MessageHeader type, String message, String functionName)
        {
            String record;

            lock (locker)
            {
                // For example, Write(STATUS, "Enter", "CheckCommStatus") gives 'STATUS: Enter:
                // CheckCommStatus'.
                record = String.Format("{0}: {1}: {2}", type.ToString(), message, functionName);
                switch (type)
                {
                    case MessageHeader.ERROR:
                        // The record is logged as it is, braces and all; it is no format string.
                        log.Error(record);
                        break;
                    case MessageHeader.MESSAGE:
                        log.Info(record);
                        break;
                    case MessageHeader.MODEM:
                        log.Debug(record);
                        break;
                    case MessageHeader.STATUS:
                        log.Info(record);
                        break;
                    case MessageHeader.TEST:
                        log.Debug(record);
                        break;
                    case MessageHeader.DEBUG:
                        log.Debug(record);
                        break;
                    case MessageHeader.TRACE:
                        log.Debug(record);
                        break;
                    case MessageHeader.TRANSFER:
                        log.Info(record);
                        break;
                    default:
                        log.Debug(record);
                        break;
                }

                // DisplayMessage is called on whatever thread called Write, while the lock is
                // still held.
                if (GlobalInfo.debugMode)
                {
                    // display to debug screen
                    if (GlobalInfo.debugForm != null)
                        GlobalInfo.debugForm.DisplayMessage(record);
                }
            }
        }
    }
}
