/*
 * Holds the settings file's values in memory and writes them back. The constructor fills a table
 * of seventeen known element names, each mapped to a list. It then reads the XML file at
 * GlobalInfo.xmlSettingsFilePath and appends the text of every matching element to that element's
 * list. Each property reads or replaces the first entry of one list and returns null when the list
 * is empty. SaveSettings rewrites the whole file from the first entry of each non-empty list,
 * under the same element names, so a saved file reads back into the same keys.
 */
using System.IO;
using System.Collections;
using System.Xml;
using System;
using GalviVia;

namespace TransportManager
{
    /// <summary>
    /// Reads and creates the settings.xml file
    /// </summary>
    public class SettingsXML
    {
        /// <summary>
        /// Keys are the XML element names and values are ArrayLists of strings; only the keys added
        /// in the constructor exist, and every property and SaveSettings casts the lookup without
        /// checking it.
        /// </summary>
        private Hashtable table = null;

        /// <summary>
        /// Default constructor, reads the XML from settings.xml file
        /// </summary>
        public SettingsXML()
        {
            XmlTextReader reader = null;
            try
            {
                // Keys must exist before the file is read, because ParseConfig keeps only elements
                // whose names are already keys; any other element in the file is ignored.
                table = new Hashtable();
                table.Add("debug-mode", new ArrayList());
                table.Add("poll-time-min", new ArrayList());
                table.Add("device-id", new ArrayList());
                table.Add("registration-id", new ArrayList());
                table.Add("download-name", new ArrayList());
                table.Add("download-path", new ArrayList());
                table.Add("upload-name", new ArrayList());
                table.Add("upload-path", new ArrayList());
                table.Add("privateIpAddr", new ArrayList());
                table.Add("remoteServiceCode", new ArrayList());
                table.Add("connectionNumber", new ArrayList());
                table.Add("signalStrengthPoll", new ArrayList());
                table.Add("vpn-code", new ArrayList());
                table.Add("modem-id", new ArrayList());
                table.Add("vnc-keep-alive", new ArrayList());
                table.Add("viper-version", new ArrayList());
                table.Add("everest-code", new ArrayList());
                try
                {
                    // The file may fail to open here or on the first Read inside ParseConfig;
                    // either way, a FileNotFoundException is caught below and every list stays
                    // empty, so each property returns null until set.
                    reader = new XmlTextReader(GlobalInfo.xmlSettingsFilePath);
                    // With no resolver, external resources that the file refers to, such as a DTD,
                    // are not fetched.
                    reader.XmlResolver = null;
                    ParseConfig(reader);
                }
                catch (FileNotFoundException)
                {
                    // A missing file is not logged; clearing reader leaves the finally block
                    // nothing to close.
                    reader = null;
                }
             }
            catch (Exception e)
            {
                // Any other failure, such as a missing directory or malformed XML, is logged by
                // message only; lists filled before the failure keep their values and the object
                // is still usable.
                TMLog.Logger.Write(MessageHeader.ERROR, e.Message, "SettingsXML");
            }
            finally
            {
                // Closes the file on both the success path and the failure paths.
                if (reader != null)
                    reader.Close();
            }
        }

        #region Get/Set - accessors

        public String DebugMode
        {
            get
            {
                // Returns only the first collected text; if the file held the element twice, the
                // later entries stay in the list but are never returned or saved.
                ArrayList list = (ArrayList)table["debug-mode"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            // Setting replaces every entry: the list is cleared first, so null or "" leaves it
            // empty, the getter then returns null and SaveSettings omits the element. For example,
            // DebugMode = "" followed by SaveSettings drops debug-mode from the file.
            set
            {
                ((ArrayList)table["debug-mode"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["debug-mode"]).Insert(0, value);
            }
        }
        public String PollTime
        {
            get
            {
                // Backed by the poll-time-min key; the property name and the element name differ.
                ArrayList list = (ArrayList)table["poll-time-min"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["poll-time-min"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["poll-time-min"]).Insert(0, value);
            }
        }
        /// <summary>
        /// The device ID/Name
        /// </summary>
        public string DeviceID
        {
            get
            {
                // Backed by device-id; like every value here, it is kept exactly as read from the
                // file, without trimming or checks.
                ArrayList list = (ArrayList)table["device-id"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["device-id"]).Clear();
                if (value == null || value.Length == 0)
                {
                    return;
                }
                ((ArrayList)table["device-id"]).Insert(0, value);
            }
        }
        /// <summary>
        /// Registration Id file location
        /// </summary>
        public string RegistrationID
        {
            get
            {
                // Backed by registration-id; the value is returned as stored, and nothing here
                // opens or checks the location it names.
                ArrayList list = (ArrayList)table["registration-id"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["registration-id"]).Clear();
                if (value == null || value.Length == 0)
                {
                    return;
                }
                ((ArrayList)table["registration-id"]).Insert(0, value);
            }
        }
        /// <summary>
        /// Name of the download files
        /// </summary>
        public string DownloadName
        {
            get
            {
                ArrayList list = (ArrayList)table["download-name"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["download-name"]).Clear();
                if (value == null || value.Length == 0)
                {
                    return;
                }
                ((ArrayList)table["download-name"]).Insert(0, value);
            }
        }
        /// <summary>
        /// Name of the path where download files are stored
        /// </summary>
        public String DownloadPath
        {
            get
            {
                // Backed by download-path; an empty element in the file leaves this null, not "".
                ArrayList list = (ArrayList)table["download-path"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["download-path"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["download-path"]).Insert(0, value);
            }
        }
        /// <summary>
        /// Name of the file that is uploaded.
        /// </summary>
        public String UploadName
        {
            get
            {
                ArrayList list = (ArrayList)table["upload-name"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["upload-name"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["upload-name"]).Insert(0, value);
            }
        }
        /// <summary>
        /// Name where the file that is uploaded is stored.
        /// </summary>
        public String UploadPath
        {
            get
            {
                ArrayList list = (ArrayList)table["upload-path"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["upload-path"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["upload-path"]).Insert(0, value);
            }
        }

        /// <summary>
        /// Where we store the users private IP address
        /// </summary>
        public string PrivateIpAddr
        {
            get
            {
                // Backed by privateIpAddr; the text is stored as read and is not parsed as an
                // address here.
                ArrayList list = (ArrayList)table["privateIpAddr"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["privateIpAddr"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["privateIpAddr"]).Insert(0, value);
            }
        }
        /// <summary>
        /// Where we store the remote service code
        /// </summary>
        public string RemoteServiceCode
        {
            get
            {
                ArrayList list = (ArrayList)table["remoteServiceCode"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["remoteServiceCode"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["remoteServiceCode"]).Insert(0, value);
            }
        }
        public string ConnectionNumber
        {
            get
            {
                // Backed by connectionNumber; numbers are kept as strings, so converting them is
                // up to the caller, which must handle a null result.
                ArrayList list = (ArrayList)table["connectionNumber"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["connectionNumber"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["connectionNumber"]).Insert(0, value);
            }
        }
        public string SignalStrengthPoll
        {
            get
            {
                // Backed by signalStrengthPoll; like PollTime, it is a string that callers must
                // convert themselves.
                ArrayList list = (ArrayList)table["signalStrengthPoll"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["signalStrengthPoll"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["signalStrengthPoll"]).Insert(0, value);
            }
        }
        /// <summary>
        /// VPN auth code
        /// </summary>
        public string VPNCode
        {
            get
            {
                // Backed by vpn-code; stored and saved as plain element text, the same as every
                // other value.
                ArrayList list = (ArrayList)table["vpn-code"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["vpn-code"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["vpn-code"]).Insert(0, value);
            }
        }
        /// <summary>
        /// Name - value as seen in "ipconfig -all"
        /// </summary>
        public string ModemID
        {
            get
            {
                // Backed by modem-id; the value is compared or used only by callers, never inside
                // this class.
                ArrayList list = (ArrayList)table["modem-id"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["modem-id"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["modem-id"]).Insert(0, value);
            }
        }
        /// <summary>
        /// Adjustable for each installation
        /// </summary>
        public string VNCKeepAlive
        {
            get
            {
                // Backed by vnc-keep-alive; returns null when the file does not set it.
                ArrayList list = (ArrayList)table["vnc-keep-alive"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["vnc-keep-alive"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["vnc-keep-alive"]).Insert(0, value);
            }
        }
        public string ViperSoftwareVersion
        {
            get
            {
                // Backed by the viper-version key, which differs from the property name.
                ArrayList list = (ArrayList)table["viper-version"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["viper-version"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["viper-version"]).Insert(0, value);
            }
        }
        /// <summary>
        /// EVEREST service code, for this installation
        /// </summary>
        public string EverestCode
        {
            get
            {
                // Backed by everest-code; returns null when the file lacks the element or the
                // element has no text.
                ArrayList list = (ArrayList)table["everest-code"];
                if (list.Count == 0)
                    return null;
                else
                    return (string)list[0];
            }
            set
            {
                ((ArrayList)table["everest-code"]).Clear();
                if (value == null || value.Length == 0)
                    return;
                ((ArrayList)table["everest-code"]).Insert(0, value);
            }
        }
        #endregion

        public void SaveSettings()
        {
            XmlTextWriter writer;
            try
            {
                // Opening with append false truncates an existing file, so afterwards the file
                // holds only what this call writes.
                writer = new XmlTextWriter(new StreamWriter(GlobalInfo.xmlSettingsFilePath, false));
            }
            catch (IOException)
            {
                // If the file cannot be opened for writing, the call returns without writing and
                // without reporting it; the in-memory values are unchanged.
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            // No XML declaration is written; the file is just the settings element, with one
            // indented child per set value.
            writer.Formatting = Formatting.Indented;
            writer.WriteStartElement("settings");
            // Elements are written in this fixed order and only for non-empty lists; only entry 0
            // is saved, so extra values collected from the file are dropped on save.
            if (((ArrayList)table["debug-mode"]).Count != 0)
                writer.WriteElementString("debug-mode", (string)((ArrayList)table["debug-mode"])[0]);
            if (((ArrayList)table["poll-time-min"]).Count != 0)
                writer.WriteElementString("poll-time-min", (string)((ArrayList)table["poll-time-min"])[0]);
            if (((ArrayList)table["device-id"]).Count != 0)
                writer.WriteElementString("device-id", (string)((ArrayList)table["device-id"])[0]);
            if (((ArrayList)table["registration-id"]).Count != 0)
                writer.WriteElementString("registration-id", (string)((ArrayList)table["registration-id"])[0]);
            if (((ArrayList)table["download-name"]).Count != 0)
                writer.WriteElementString("download-name", (string)((ArrayList)table["download-name"])[0]);
            if (((ArrayList)table["download-path"]).Count != 0)
                writer.WriteElementString("download-path", (string)((ArrayList)table["download-path"])[0]);
            if (((ArrayList)table["upload-name"]).Count != 0)
                writer.WriteElementString("upload-name", (string)((ArrayList)table["upload-name"])[0]);
            if (((ArrayList)table["upload-path"]).Count != 0)
                writer.WriteElementString("upload-path", (string)((ArrayList)table["upload-path"])[0]);
            if (((ArrayList)table["privateIpAddr"]).Count != 0)
                writer.WriteElementString("privateIpAddr", (string)((ArrayList)table["privateIpAddr"])[0]);
            if (((ArrayList)table["remoteServiceCode"]).Count != 0)
                writer.WriteElementString("remoteServiceCode", (string)((ArrayList)table["remoteServiceCode"])[0]);
            if (((ArrayList)table["connectionNumber"]).Count != 0)
                writer.WriteElementString("connectionNumber", (string)((ArrayList)table["connectionNumber"])[0]);
            if (((ArrayList)table["signalStrengthPoll"]).Count != 0)
                writer.WriteElementString("signalStrengthPoll", (string)((ArrayList)table["signalStrengthPoll"])[0]);
            if (((ArrayList)table["vpn-code"]).Count != 0)
                writer.WriteElementString("vpn-code", (string)((ArrayList)table["vpn-code"])[0]);
            if (((ArrayList)table["modem-id"]).Count != 0)
                writer.WriteElementString("modem-id", (string)((ArrayList)table["modem-id"])[0]);
            if (((ArrayList)table["vnc-keep-alive"]).Count != 0)
                writer.WriteElementString("vnc-keep-alive", (string)((ArrayList)table["vnc-keep-alive"])[0]);
            if (((ArrayList)table["viper-version"]).Count != 0)
                writer.WriteElementString("viper-version", (string)((ArrayList)table["viper-version"])[0]);
            if (((ArrayList)table["everest-code"]).Count != 0)
                writer.WriteElementString("everest-code", (string)((ArrayList)table["everest-code"])[0]);
            writer.WriteEndElement();
            // Flushing and closing push the buffered output to the file; until Close runs, the
            // file on disk may be incomplete.
            writer.Flush();
            writer.Close();
        }

        private void ParseConfig(XmlTextReader reader)
        {
            // Scans every node in document order; the root element's name is not checked, so a
            // known element name matches at any depth.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // The Hashtable compares string keys case-sensitively by default, so an
                        // element named Device-ID would not match device-id.
                        if (table.ContainsKey(reader.Name))
                            ReadValue(reader, (ArrayList)table[reader.Name], reader.Name);
                        break;
                }
            }
        }
        /// <summary>
        /// Collects text nodes until the end tag of the same name; an element with no text adds
        /// nothing and so stays unset, and an empty element (no end tag) is passed over.
        /// </summary>
        private void ReadValue(XmlTextReader reader, ArrayList list, string tag)
        {
            // Without this return, the loop below would wait for an end tag that never comes and
            // would collect text from later elements into this list.
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    // Text nodes keep their surrounding spaces, so <poll-time-min> 5
                    // </poll-time-min> stores " 5 "; CDATA and whitespace-only content arrive as
                    // other node types and are not collected.
                    case XmlNodeType.Text:
                        list.Add(reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        // Only an end tag with this element's name ends the scan, so text inside
                        // nested child elements is collected too; for example,
                        // <device-id><a>x</a></device-id> stores "x".
                        if (tag == reader.Name)
                            return;
                        break;
                }
            }
        }
    }
}
