/*
 * Serves as the shared base for the modem classes. It fixes the operations each modem provides and
 * supplies the modem address and a remote access code helper. GetRemoteAccessCode validates a
 * dotted IPv4 string with ValidateIP and packs the four octets into one 35-bit value. It cuts that
 * value into seven 5-bit groups plus a 5-bit checksum and maps each through EncodeDigit into a
 * nine-character code with a hyphen in the middle. On invalid input it returns the error text
 * ValidateIP wrote instead.
 */
using System;

namespace TransportManager
{
    /// <summary>
    /// Abstract base class for different radios. 
    /// Concrete classes are to override the functions of this class.
    /// </summary>
    internal abstract class WirelessModemBase
    {
        /// <summary>
        /// Default modem address used by both modem classes when opening the socket; the settings'
        /// privateIpAddr, when set, takes its place for all of them.
        /// </summary>
        public const string IP_ADDRESS = "10.1.1.1";
        public const string PASSWORD = "<MODEM_PASSWORD>\r\n";

        /// <summary>
        /// The settings' privateIpAddr when set, else IP_ADDRESS.
        /// </summary>
        public static string ModemAddress
        {
            get
            {
                string address = GalviVia.GlobalInfo.settings.PrivateIpAddr;
                return String.IsNullOrEmpty(address) ? IP_ADDRESS : address;
            }
        }
        
        #region Abstract Members
        public abstract bool ConnectModem();
        public abstract bool DisconnectModem();
        public abstract bool GetModemData(ref int signal, ref string ip);
        public abstract int GetSignalStrength(string inputStr);
        public abstract string GetIPAddress(string inputStr);
        /// <summary>
        /// Unique device ID for each modem
        /// </summary>
        /// <returns></returns>
        public abstract string GetModemID();
        #endregion

        #region Remote Access Setup Functions

        public string GetRemoteAccessCode(string ipAddress)
        {
            int val = 0;
            // Masks one 5-bit group; the same mask trims the checksum.
            long bitMask = 0x1f;
            long ipCoded = 0;
            int chkSum = 0;
            int[] coded7bits = new int[7];
            char[] vncCode = new char[9];
            string strIP = "";

            if (ValidateIP(ipAddress, ref strIP))
            {
                string[] _ipAddress = ipAddress.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);

                // Each octet is added and then shifted 8 bits, except the last, which is shifted
                // 3. The result is a<<27 | b<<19 | c<<11 | d<<3: 35 bits, exactly seven 5-bit
                // groups, which fits in a long.
                for (int i = 0; i < 4; i++)
                {
                    val = Convert.ToInt16(_ipAddress[i]);
                    ipCoded += val;

                    if (i == 3)
                        ipCoded <<= 3;
                    else
                        ipCoded <<= 8;
                }

                // Groups are taken from the low end into index 6 down to 0, so coded7bits[0] holds
                // the top bits. Example: octets 0,0,0,1 give the value 8, groups 0,0,0,0,0,0,8,
                // checksum 8 and the code "0000-0088".
                for (int i = 6; i >= 0; i--)
                {
                    coded7bits[i] = (int)(bitMask & ipCoded);
                    chkSum += coded7bits[i];
                    ipCoded >>= 5;
                }

                // chksum is only 5 bits 31=max dec number
                chkSum = (int)(chkSum & bitMask);
            
                vncCode[0] = EncodeDigit(coded7bits[0]);
                vncCode[1] = EncodeDigit(coded7bits[1]);
                vncCode[2] = EncodeDigit(coded7bits[2]);
                vncCode[3] = EncodeDigit(coded7bits[3]);
                vncCode[4] = '-';
                vncCode[5] = EncodeDigit(coded7bits[4]);
                vncCode[6] = EncodeDigit(coded7bits[5]);
                vncCode[7] = EncodeDigit(coded7bits[6]);
                vncCode[8] = EncodeDigit(chkSum);

                // convert it to a string
                strIP = new string(vncCode);
            }

            return strIP;
        }

        public bool ValidateIP(string ipAddress, ref string vncCode)
        {
            bool retVal = true;
            int val = 0;

            // Each failure writes an error text into vncCode, and GetRemoteAccessCode returns that
            // text as its result.
            if (ipAddress.Length < 1)
            {
                retVal = false;
                vncCode = "Error-001";
                return false;
            }

            string[] _ipAddress = ipAddress.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);


            if (_ipAddress.Length != 4)
            {
                retVal = false;
                vncCode = "Error-002";
                return false;
            }

            // An out-of-range octet doesn't stop the loop; every part is still converted. A
            // non-numeric part makes Convert.ToInt32 throw FormatException.
            for (int i = 0; i < _ipAddress.Length; i++)
            {
                val = Convert.ToInt32(_ipAddress[i]);

                if (val < 0 || val > 255)
                {
                    retVal = false;
                    vncCode = "Error-003";
                }
            }
            return retVal;
        }

        public char EncodeDigit(int value)
        {
            // encodedList has 32 entries, one per 5-bit value, so every value GetRemoteAccessCode
            // produces finds an entry; anything larger maps to '0'.
            if (value >= encodedList.Length)
                return '0';

            return encodedList[value];
        }

        /// <summary>
        /// Holds the digits and letters, leaving out G, I, O and Q; the index is the 5-bit value.
        /// </summary>
        static char[] encodedList = new char[] { '0','1','2','3',
                                             '4', '5', '6', '7',
                                             '8', '9', 'A', 'B',
                                             'C', 'D', 'E', 'F',
                                             'H', 'J', 'K', 'L',
                                             'M', 'N', 'P', 'R',
                                             'S', 'T', 'U', 'V',
                                             'W', 'X', 'Y', 'Z' }; 
        #endregion
    }
}
