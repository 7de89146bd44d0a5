/*
 * Holds process-wide feature flags that other components read and write, and wraps a native DLL
 * that exchanges tag, data and polygon strings with windows of the zulu process. GetEverestMessage
 * takes a received Windows message. It sets the DLL message id, sizes buffers from the DLL's
 * maximum lengths and reads the payload named by the message's LParam. It then logs that payload
 * and hands polygon payloads to Polygon.ParsePolygonData. SendEverestMessage goes the other way
 * and pushes one payload to every running process with the zulu name.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalviVia;


namespace TransportManager.RabbitMQClient
{
    /// <summary>
    /// keep a collection of global variables and methods used between components
    /// </summary>
    class EventGlobal
    {
        public static bool DFTSenderEnabled = false;
        public static bool DFTListenerEnabled = false;
        public static bool DFTStatusEnabled = false;
        public static bool VNCEnabled = false;
        public static bool WebBrowserEnabled = false;
        public static bool WebPageEnabled = false;
        public static bool JobEnabled = false;
        public static bool RTDREnabled = false;
        public static Guid activeJobGuid = new Guid();  //job responsible for initiating an RTDR
        /// <summary>
        /// Clears every feature flag except RTDREnabled, and leaves activeJobGuid unchanged.
        /// </summary>
        public static void DisableAllFeatures()
        {
            DFTSenderEnabled = false;
            DFTListenerEnabled = false;
            DFTStatusEnabled = false;
            VNCEnabled = false;
            WebBrowserEnabled = false;
            WebPageEnabled = false;
            JobEnabled = false;
        }
        private static TMLog log = TMLog.Logger;    //global instance of log class
       

        #region EVEREST_MESSAGE

        #region EVEREST_MESSAGE_VARIABLES
        /// <summary>
        /// DllImport resolves this bare file name through the normal DLL search path when one of
        /// the imports below is first called.
        /// </summary>
        private const string WmCpyDta = "WmCpyDta.dll";            //Path to EverestMessage DLL file
        #endregion

        #region WmCpyDta DLL communication functions
        [DllImport(WmCpyDta, EntryPoint = "WmCpyDta_MaxTagLen")]
        private static extern int WmCpyDta_MaxTagLen();

        [DllImport(WmCpyDta, EntryPoint = "WmCpyDta_MaxDataLen")]
        private static extern int WmCpyDta_MaxDataLen();

        [DllImport(WmCpyDta, EntryPoint = "WmCpyDta_MaxPolyDataLen")]
        private static extern int WmCpyDta_MaxPolyDataLen();

        [DllImport(WmCpyDta, EntryPoint = "WmCpyDta_GetMessage_sTagData")]
        private static extern bool WmCpyDta_GetMessage_sTagData(int hReceiver, int hSender, int lParam, StringBuilder lpTag, StringBuilder lpData, StringBuilder polygonData);

        [DllImport(WmCpyDta, EntryPoint = "WmCpyDta_SendMessage_sTagData")]
        private static extern int WmCpyDta_SendMessage_sTagData(int hReceiver, int hSender, string strTag, string strData, string strPolygonData);

        [DllImport(WmCpyDta, EntryPoint = "WmCpyDta_BaseDefaultMsgId")]
        private static extern int WmCpyDta_BaseDefaultMsgId();

        [DllImport(WmCpyDta, EntryPoint = "WmCpyDta_SetMessageId")]
        private static extern void WmCpyDta_SetMessageId(int iMsgId);
        #endregion

        public static void GetEverestMessage(Message m)
        {
            // Sets the DLL's message id to its base default before each read, so every read here
            // uses that same id.
            WmCpyDta_SetMessageId(WmCpyDta_BaseDefaultMsgId());

            // Each buffer's capacity is the maximum length the DLL reports for that field, so the
            // native side can write up to that many characters.
            StringBuilder tagvar = new StringBuilder(WmCpyDta_MaxTagLen());
            StringBuilder datavar = new StringBuilder(WmCpyDta_MaxDataLen());
            StringBuilder polygonData = new StringBuilder(WmCpyDta_MaxPolyDataLen());

            // Receiver and sender handles are passed as 0, so only LParam identifies the payload.
            // When the call returns false, nothing is logged or parsed.
            if (WmCpyDta_GetMessage_sTagData(0, 0, (int)m.LParam, tagvar, datavar, polygonData))
            {
                string tag = tagvar.ToString();
                string data = datavar.ToString();
                string polygon = polygonData.ToString();
                log.Write(MessageHeader.TEST, "message tag - " + tag, "GetEverestMessage");
                log.Write(MessageHeader.TEST, "message data - " + data, "GetEverestMessage");
                // Splitting on commas only serves logging, one line per item. An empty polygon
                // string still yields one empty item.
                string[] polygonContents = polygon.Split(',');
                foreach (string item in polygonContents)
                {
                    log.Write(MessageHeader.TEST, item, "GetEverestMessage");
                }
                
                // Uses Contains rather than equality, so any tag that includes this text is
                // treated as polygon data.
                if (tag.Contains("POLYGON_DATA"))
                {
                    GlobalInfo.polygonCount++;
                    // Wraps the counter so the next increment cannot overflow. For example,
                    // MaxValue - 1 increments to MaxValue and is reset to 0.
                    if (GlobalInfo.polygonCount == Int32.MaxValue)  //restart global variable if too high
                        GlobalInfo.polygonCount = 0;
                    Polygon.ParsePolygonData(polygon);
                }
            }
        }
        public static void SendEverestMessage(string tag, string data, string polygon)
        {
            // Matches processes by the enum member's name. If no process matches, nothing is sent.
            Process[] AppRunning = Process.GetProcessesByName(
                Slingshot.HighAvailabilityMessaging.MessagingTypes.TargetApp.zulu.ToString());
            foreach (Process p in AppRunning)
            {
                // Sends the same tag, data and polygon to each process, addressed by its main
                // window handle, with 0 as the sender handle.
                WmCpyDta_SendMessage_sTagData(p.MainWindowHandle.ToInt32(), 0, tag, data, polygon);
            }
        }
        #endregion
    }
}
