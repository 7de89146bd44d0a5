/*
 * Talks to another modem type over a socket to its AT command port. ConnectModem waits for a
 * password prompt and sends the password. GetModemData sends a diagnostic command and, once a
 * reply containing OK arrives, picks the RSSI and WAN IP lines out of it. GetModemID does the same
 * with the identity command to extract an ESN or IMEI. The parsers cut fixed-width prefixes off
 * each line, so they depend on the exact reply layout.
 */
using System;

namespace TransportManager
{
    internal class WirelessModemBluetree : WirelessModemBase
    {
        public const int BLUETREE_PORT = 6070;
        public const string BLUETREE_DIAGNOSTIC = "AT+BMDIAG\r\n";
        public const string BLUETREE_ESN = "ATI1\r\n";
        private TMLog log = TMLog.Logger;

        public override bool ConnectModem()
        {
            bool retVal = false;
            string input = string.Empty;
            
            // Returns false without waiting if the socket can't be opened.
            if (SocketManager.ConnectSocket(WirelessModemBase.ModemAddress, BLUETREE_PORT.ToString()) == false)
                return retVal;
            
            // send a message to radio to test it.
            for (int i = 0; i < 10; i++ )
            {
                input = SocketManager.GetMessage();

                if (input.Contains("password") || input.Contains("Password"))
                {
                    retVal = true;
                    break;
                }
                
                // Ten reads with 100 ms pauses give the prompt roughly one second before the
                // connect fails.
                System.Threading.Thread.Sleep(100);
            }


            // send password
            if (retVal)
            {
                retVal = SendPassword();
            }

            return retVal;
        }

        public bool SendPassword()
        {
            bool retVal = false;
            string input = string.Empty;

            SocketManager.SendMessage(WirelessModemBase.PASSWORD);
            
            for (int i = 0; i < 10; i++)
            {
                input = SocketManager.GetMessage();

                // "PASS" means accepted and "WRONG" ends early with false. No answer within ten
                // reads also gives false.
                if (input.Contains("PASS"))
                {
                    retVal = true;
                    break;
                }

                if (input.Contains("WRONG"))
                {
                    break;
                }

                System.Threading.Thread.Sleep(100);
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
            bool retVal = false;
            string input = string.Empty;
            string[] separator = new string[] { "\r\n" };
            signal = 0;
            ip = "";
            
            SocketManager.SendMessage(WirelessModemBluetree.BLUETREE_DIAGNOSTIC);

            for (int i = 0; i < 10; i++)
            {
                input = SocketManager.GetMessage();

                // Only a read containing OK is parsed. If their lines are missing, signal and ip
                // keep 0 and empty, yet the method still returns true.
                if (input.Contains("OK"))
                {
                    string[] _values = input.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                    for (int j = 0; j < _values.Length; j++)
                    {
                        if (_values[j].Contains("RSSI:"))
                            signal = GetSignalStrength(_values[j]);
                        else if (_values[j].Contains("WAN IP:"))
                            ip = GetIPAddress(_values[j]);
                    }
                    
                    retVal = true;
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }
            return retVal;
        }

        public override int GetSignalStrength(string inputStr)
        {
            // Takes a line such as "RSSI: -85 dBm" (13 characters): the first 6 and last 4
            // characters are cut off, leaving "-85". Lines shorter than 11 or longer than 15
            // characters give 0.
            if (inputStr.Length < 11 || inputStr.Length > 15)
                return 0;
            inputStr = inputStr.Remove(0, 6);
            inputStr = inputStr.Remove(inputStr.Length - 4);
            int signal = Convert.ToInt32(inputStr);
            return signal;
        }

        public override string GetIPAddress(string inputStr)
        {
            string ipAddress = "";
            
            // Skips the first 8 characters, the "WAN IP:" label and one more, then copies
            // characters up to the first comma.
            inputStr = inputStr.Remove(0, 8);

            for (int i = 0; i < inputStr.Length; i++ )
            {
                if (inputStr[i] == ',')
                    break;
                ipAddress += inputStr[i];
            }

            ipAddress += '\0';
            return ipAddress;
        }

        public override string GetModemID()
        {
            string input = string.Empty;
            string[] separator = new string[] { "\r\n" };
            string id = string.Empty;

            SocketManager.SendMessage(WirelessModemBluetree.BLUETREE_ESN);

            for (int i = 0; i < 10; i++)
            {
                input = SocketManager.GetMessage();

                if (input.Contains("OK"))
                {
                    string[] _values = input.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                    for (int j = 0; j < _values.Length; j++)
                    {
                        // If a reply holds both an ESN and an IMEI line, whichever comes later
                        // wins.
                        if (_values[j].Contains("ESN:"))
                            id = ParseForESN(_values[j]);
                        else if (_values[j].Contains("IMEI:"))
                            id = ParseForIMEI(_values[j]);
                    }
                    // Stops after the first OK reply even if it held no ID, leaving id empty.
                    break;
                }

                System.Threading.Thread.Sleep(100);
            }
            return id;
        }

        public string ParseForESN(string inputStr)
        {
            string id = "";
            try
            {
                if (inputStr.Length > 5)
                {
                    // After the first 5 characters, two hex digits and then six more are converted
                    // to decimal and padded to 3 and 8 digits. Example: "9F1A2B3C" gives 159 and
                    // 1715004, so the result is "15901715004".
                    inputStr = inputStr.Remove(0, 5);

                    string _high = inputStr.Substring(0, 2);
                    string _low = inputStr.Substring(2, 6);

                    int high = Convert.ToInt32(_high, 16);
                    int low = Convert.ToInt32(_low, 16);

                    id = String.Format("{0:000}{1:00000000}", high, low);
                }
            }
            catch (FormatException err)
            {
                log.Write(MessageHeader.ERROR, err.Message, "ParseForESN");
                id = "";
            }
            return id;
        }

        public string ParseForIMEI(string inputStr)
        {
            string id = "";

            if (inputStr.Length > 6)
            {
                // Drops the first 6 characters, the "IMEI:" label and one more, and keeps the rest
                // as is.
                id = inputStr.Remove(0, 6);
            }

            return id;
        }

    }


}
