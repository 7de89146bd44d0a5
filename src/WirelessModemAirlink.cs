/*
 * Talks to one modem type over a socket to its AT command port. ConnectModem opens the socket to
 * ModemAddress, waits for a password prompt and sends the password. GetModemData then queries
 * signal strength and network IP and decides whether the link is usable. Each query sends one AT
 * command and polls SocketManager every 300 ms, taking the first reply line that looks like the
 * wanted value. All of this uses SocketManager's one socket, so the queries follow ConnectModem.
 */
using System;

namespace TransportManager
{
    internal class WirelessModemAirlink : WirelessModemBase
    {
        public const int AIRLINK_PORT = 2332;
        public const string AIRLINK_GET_IP = "AT*NETIP?\r\n";
        public const string AIRLINK_GET_SIGNAL = "AT*NETRSSI?\r\n";
        private TMLog log = TMLog.Logger;

        public override bool ConnectModem()
        {
            string funcName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            bool retVal = false;
            int count = 0;
            string messageIn;

            // Fails at once if the socket won't open; the password step runs only after a prompt
            // is seen.
            if (SocketManager.ConnectSocket(WirelessModemBase.ModemAddress, AIRLINK_PORT.ToString()))
            {
                while (true)
                {
                    messageIn = SocketManager.GetMessage();

                    if (messageIn.Contains("password") || messageIn.Contains("Password"))
                    {
                        retVal = true;
                        break;
                    }
                    // count is checked before it is incremented, so up to 12 reads, with about 3.3
                    // s of sleeps between them, happen before giving up.
                    if (count > 10)
                    {
                        log.Write(MessageHeader.STATUS, "timeout did not get password prompt from airlink", funcName);
                        retVal = false;
                        break;
                    }
                    System.Threading.Thread.Sleep(300);
                    count++;
                }
                if (retVal)
                {
                    retVal = SendPassword();
                }
            }
            return retVal;
        }

        public bool SendPassword()
        {
            bool retVal = true;
            int count = 0;

            // Success is assumed unless a reply contains "Invalid" or a 12th non-empty reply
            // arrives. The first empty read ends the wait with true.
            SocketManager.SendMessage(WirelessModemBase.PASSWORD);

            while (true)
            {
                string input = SocketManager.GetMessage();

                // just check for junk
                if(input.Length < 1)
                    break;

                if (count > 10 || input.Contains("Invalid"))
                {
                    retVal = false;
                    break;
                }
                System.Threading.Thread.Sleep(300);
                count++;
            }
            return retVal;
        }

        public override bool DisconnectModem()
        {
            SocketManager.DisconnectSocket();

            return true;
        }

        public override bool GetModemData(ref int signal, ref string ip)
        {
            // pass in empty string since we are not using it in this function
            signal = GetSignalStrength("");
            ip = GetIPAddress("");

            // Both bounds are exclusive. A reading of 0 from a failed query is rejected, as is
            // exactly -20 or an empty IP.
            if (signal > GalviVia.GlobalInfo.WEAK_SIGNAL && signal < -20 && ip != string.Empty)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Send data to the airlink radio to get signal strength
        /// </summary>
        /// <returns></returns>
        public override int GetSignalStrength(string inputStr)
        {
            string funcName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            bool keepReading = true;
            int count = 0;
            int signal = 0;
            
            string messageIn;
            string[] separator = new string[] { "\r\n" };
            
            SocketManager.SendMessage(WirelessModemAirlink.AIRLINK_GET_SIGNAL);

            // The first line containing '-' is taken as the RSSI. A parse error is logged and 0 is
            // returned.
            while (keepReading)
            {
                messageIn = SocketManager.GetMessage();

                // Reads of one character or less count toward the limit: once count passes 10 such
                // a read ends the loop and 0 is returned. Non-empty reads without a '-' line also
                // advance count, but they never end the loop by themselves.
                if (messageIn.Length > 1)
                {
                    try
                    {
                        string[] str_values = messageIn.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < str_values.Length; i++)
                        {
                            if (str_values[i].Contains("-"))
                            {
                                // The whole line must be an integer such as "-85". Any other text
                                // makes Convert.ToInt32 throw, and the catch then ends the loop
                                // with 0.
                                signal = Convert.ToInt32(str_values[i]);
                                keepReading = false;
                                break;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        log.Write(MessageHeader.ERROR, err.Message, funcName);
                        keepReading = false;
                        break;
                    }
                }
                else
                {
                    if (count > 10)
                        break;
                }
                System.Threading.Thread.Sleep(300);
                count++;
            }
            return signal;
        }

        public override string GetIPAddress(string inputStr)
        {
            string funcName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            bool keepReading = true;
            int count = 0;
            string ipAddress = "";

            string messageIn;
            string[] separator = new string[] { "\r\n" };

            SocketManager.SendMessage(WirelessModemAirlink.AIRLINK_GET_IP);

            while (keepReading)
            {
                messageIn = SocketManager.GetMessage();

                if (messageIn.Length > 1)
                {
                    try
                    {
                        string[] str_values = messageIn.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < str_values.Length; i++)
                        {
                            // A line counts as the address only if it has a dot and more than 7
                            // characters, so a 7-character dotted value is skipped.
                            if (str_values[i].Contains(".") && str_values[i].Length > 7)
                            {
                                ipAddress = str_values[i];
                                keepReading = false;
                                break;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        log.Write(MessageHeader.ERROR, err.Message, funcName);
                        keepReading = false;
                        break;
                    }
                }
                else
                {
                    if (count > 10)
                        break;
                }
                System.Threading.Thread.Sleep(300);
                count++;
            }
            return ipAddress;
        }

        public override string GetModemID()
        {
            return "";
        }
    }
}
