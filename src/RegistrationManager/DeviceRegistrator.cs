/*
 * Asks the registration server for a device registration by HTTP GET and keeps the three values it
 * returns. RequestRegistration builds the query from the current device ID and the software
 * version, then reads the whole response body. A reply of exactly three non-empty CRLF-separated
 * lines is stored as the registration code, device ID and broker password, which callers then read
 * through the properties. Any other reply, or a WebException, yields false and leaves the stored
 * values as they were.
 */
using System;
using System.Net;
using System.IO;
using TransportManager;

namespace RegistrationManager
{
    public class DeviceRegistrator
    {
        private TMLog log = TMLog.Logger;

        private string deviceID;
        public string DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }
        
        private string regCode;
        public string RegCode
        {
            get { return regCode; }
            set { regCode = value; }
        }

        private string brokerPass;
        public string BrokerPass
        {
            get { return brokerPass; }
            set { brokerPass = value; }
        }

        /// <summary>
        /// All three values start empty, so a caller that reads them before a successful request
        /// gets empty strings.
        /// </summary>
        public DeviceRegistrator()
        {
            deviceID = string.Empty;
            regCode = string.Empty;
            brokerPass = string.Empty;
        }

        public bool RequestRegistration(string currentDeviceID)
        {
            string funcName = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            log.Write(MessageHeader.STATUS, "Request new registration from Slingshot", funcName);
            bool status = false;

            WebRequest req = null;
            WebResponse rsp = null;
            StreamReader sr = null;
            string content = string.Empty;
            string urlStr = string.Empty;

            try
            {
                // The server part comes from baseURL, which is fixed from the first site entry;
                // only the device ID and the version vary per call.
                urlStr = String.Format("{0}/registration?deviceID={1}&platform={2}&version={3}", 
                                                        baseURL,
                                                        currentDeviceID,
                                                        "ViperPro",
                                                        GalviVia.GlobalInfo.viperVersion);
                log.Write(MessageHeader.STATUS, urlStr, funcName);
                req = WebRequest.Create(urlStr);
                rsp = req.GetResponse();
                sr = new StreamReader(rsp.GetResponseStream());

                // Only WebException is caught here; other exceptions reach the caller. The
                // response and reader are closed either way.
                content = sr.ReadToEnd();
            }
            catch (WebException webErr)
            {
                log.Write(MessageHeader.ERROR, webErr.Message, funcName);
                return false;
            }
            finally
            {
                if (sr != null)
                    sr.Close();
                if (rsp != null)
                    rsp.Close();
            }

            if (content != null)
            {
                log.Write(MessageHeader.STATUS, "registration response received", funcName);
                string[] separator = new string[] { "\r\n" };
                // RemoveEmptyEntries means blank lines and a trailing CRLF don't count. For
                // example, "R1\r\nD1\r\nP1\r\n" gives three tokens.
                string[] contentTokens = content.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                if (contentTokens.Length == 3)
                {
                    // The reply order is fixed: registration code first, then device ID, then
                    // broker password.
                    regCode = contentTokens[0];
                    deviceID = contentTokens[1];
                    brokerPass = contentTokens[2];
                    status = true;

                    log.Write(MessageHeader.STATUS, "device id: " + deviceID, funcName);
                    log.Write(MessageHeader.STATUS, "reg code: " + regCode, funcName);
                    // The password is masked so it never reaches the log.
                    log.Write(MessageHeader.STATUS, "broker pass: ********", funcName);
                }
            }

            log.Write(MessageHeader.STATUS, "Request status: " + status.ToString(), funcName);
            return status;
        }

        /// <summary>
        /// Set once, from the first site entry, when the class is initialized; later changes to the
        /// site list don't affect it.
        /// </summary>
        static string baseURL = WirelessDNS.siteList[0].address;
    }
}
