using System;
using System.Threading;


namespace TransportManager
{
    /// <summary>
    /// All state is static, so creating an instance only resets the modem data; Connect and
    /// StopModem share it across callers.
    /// </summary>
    class WirelessModem
    {

        private const int RETRY_LIMIT = 3;

        // modem data
        private static int signalStrength;
        private static string ipAddress;
        private static string remoteServiceCode;
        private static string modemID;

        private static bool connected;
        private static WirelessModemBase modem;

        public WirelessModem()
        {
            connected = false;
            signalStrength = GalviVia.GlobalInfo.BAD_SIGNAL;
            ipAddress = String.Empty;
            remoteServiceCode = String.Empty;
            modemID = String.Empty;
        }

        /// <summary>
        /// Makes at most RETRY_LIMIT (3) attempts, 500 ms apart. Success is judged only by the
        /// signal strength not being BAD_SIGNAL, and the out values always take whatever is left,
        /// empty after a failed attempt.
        /// </summary>
        public static void Connect(ref string vncCode, ref int signal, ref string esn)
        {
            // loop until modem is correctly initialized
            for (int i = 0; i < RETRY_LIMIT; i++)
            {
                if (StartModem())
                {
                    // GetModemData fills signalStrength and ipAddress through ref; the access code
                    // lookup needs that IP.
                    if (modem.GetModemData(ref signalStrength, ref ipAddress))
                    {
                        modemID = modem.GetModemID();
                        remoteServiceCode = modem.GetRemoteAccessCode(ipAddress);

                        // stop modem if unable to get vnc code
                        if (remoteServiceCode.Contains("Error"))
                            StopModem();
                    }
                    else
                    {
                        // data was not captured
                        StopModem();
                    }
                }

                // if modem was able to connect and get all proper data, exit retry loop
                if (signalStrength != GalviVia.GlobalInfo.BAD_SIGNAL)
                    break;

                // wait half a second before trying again
                Thread.Sleep(GalviVia.GlobalInfo.HALF_SECOND);
            }

            vncCode = remoteServiceCode;
            signal = signalStrength;
            esn = modemID;
        }

        /// <summary>
        /// Returns true without reconnecting when the socket is up and a modem has already
        /// connected. Otherwise it tries Bluetree, then Airlink.
        /// </summary>
        private static bool StartModem()
        {
            bool status = true;

            // start modem if socket communication is not established or modem connection data is missing
            if (!SocketManager.IsSocketConnected() || !connected)
            {
                // attempt to first use use bluetree modem
                modem = new WirelessModemBluetree();

                if (modem.ConnectModem())
                {
                    connected = true;
                    return true;
                }
                else
                    StopModem();

                // assume modem is using airlink modem hardware
                modem = new WirelessModemAirlink();

                if (modem.ConnectModem())
                {
                    connected = true;
                    return true;
                }
                else
                    StopModem();

                status = false;
            }

            return status;
        }

        /// <summary>
        /// Also called between attempts, so every failed path resets the signal to BAD_SIGNAL,
        /// which is what ends or continues the retry loop.
        /// </summary>
        public static void StopModem()
        {
            // disconnect modem if refeence is not null
            if (modem != null)
            {
                modem.DisconnectModem();
                modem = null;
            }

            // set to default values
            signalStrength = GalviVia.GlobalInfo.BAD_SIGNAL;
            ipAddress = String.Empty;
            remoteServiceCode = String.Empty;
            modemID = String.Empty;
            connected = false;
        }


    }
}
