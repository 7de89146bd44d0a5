using System.Xml;
using System.IO;
using GalviVia;

namespace TransportManager
{
    /// <summary>
    /// The history is kept newest-first in a fixed array of maxFiles (25) slots; a null slot marks
    /// the end of the list.
    /// </summary>
    class TransferHistoryXML
    {
        // instance data member
        private static TransferHistoryXML txRcvHistoryFile = null;
        private static TransferedFile[] fileList = null;
        private static int maxFiles = 25;

        public TransferHistoryXML()
        {
            // check if settings file is present on the unit, it is located in the config folder
            if (File.Exists(GlobalInfo.xmlFileTransferHistoryFilePath))
            {
                ReadXMLFileList();
            }
            else
            {
                // create file as default empty
                SaveTxRecvHistoryFile();
            }
        }

        /// <summary>
        /// Lazily creates the single instance; the constructor loads the file or writes an empty
        /// one.
        /// </summary>
        public static TransferHistoryXML InitTxRecvHistoryFile()
        {
            if (txRcvHistoryFile == null)
                txRcvHistoryFile = new TransferHistoryXML();

            return txRcvHistoryFile;
        }

        /// <summary>
        /// Overwrites the file (append is false). Writing stops at the first null slot, so entries
        /// after a gap are lost.
        /// </summary>
        public static void SaveTxRecvHistoryFile()
        {
            if (fileList == null)
                fileList = new TransferedFile[maxFiles];

            // open file writer for updating pertinant information
            XmlTextWriter writer = new XmlTextWriter(new StreamWriter(GlobalInfo.xmlFileTransferHistoryFilePath, false));

            // set formatting options 
            writer.Formatting = Formatting.Indented;

            writer.WriteStartElement("fileTransferHistory");

            if (fileList != null && fileList.Length > 0)
            {
                for (int i = 0; i < fileList.Length && fileList[i] != null; i++)
                {
                    writer.WriteStartElement("file");
                    writer.WriteElementString("name", fileList[i].fileName);
                    writer.WriteElementString("date", fileList[i].date);
                    writer.WriteElementString("fileSize", fileList[i].fileSize);
                    writer.WriteElementString("fileType", fileList[i].fileType);
                    writer.WriteElementString("transferDirection", fileList[i].transferDirection);
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
            writer.Flush();
            writer.Close();
        }
        /// <summary>
        /// Expects fileList to exist, that is, InitTxRecvHistoryFile has run. The list is shifted
        /// down by one and the new entry goes at index 0. With 25 entries full, the entry at index
        /// 24 is overwritten by index 23 and the oldest entry drops out.
        /// </summary>
        public static void AddFileToList(string _fileName, string _date, string _fileSize, string _fileType, string _transferDirection)
        {
            int i = 0;

            // find the first avilable space 
            for ( ; i < fileList.Length; i++)
            {
                if (fileList[i] == null)
                {
                    break;
                }
            }

            // roll out old entries
            for (int j = i-1; j >= 0; j--)
            {
                // A new slot is allocated only when the list is not full, so the shift has
                // somewhere to copy the last entry.
                if (j == i-1 && i < maxFiles)
                {
                    fileList[j + 1] = new TransferedFile();
                }

                // When full, i is 25, and this guard stops a write past index 24.
                if (j < maxFiles-1)
                {
                    fileList[j + 1].fileName = fileList[j].fileName;
                    fileList[j + 1].date = fileList[j].date;
                    fileList[j + 1].fileSize = fileList[j].fileSize;
                    fileList[j + 1].fileType = fileList[j].fileType;
                    fileList[j + 1].transferDirection = fileList[j].transferDirection;
                }
            }

            // add new entry to top of list
            if (fileList[0] == null)
                fileList[0] = new TransferedFile();
            fileList[0].fileName = _fileName;
            fileList[0].date = _date;
            fileList[0].fileSize = _fileSize;
            fileList[0].fileType = _fileType;
            fileList[0].transferDirection = _transferDirection;
        }
        public TransferedFile[] GetFileList()
        {
            return fileList;
        }

        /// <summary>
        /// read the contents of the xml file into the fileList data member
        /// </summary>
        private void ReadXMLFileList()
        {
            // Entries are filled in file order, so the saved newest-first order is kept. A file
            // with more than 25 file elements would index past the array.
            XmlTextReader xmlReader = null;
            if (fileList == null)
                fileList = new TransferedFile[maxFiles];

            try
            {
                xmlReader = new XmlTextReader(GlobalInfo.xmlFileTransferHistoryFilePath);
                // A null resolver keeps the reader from fetching external DTDs or entities.
                xmlReader.XmlResolver = null;
            }
            catch (FileNotFoundException)
            {
                xmlReader = null;
                return;
            }

            // move reader to first element
            try
            {
                // A malformed or empty file leaves fileList empty, with no exception raised.
                xmlReader.MoveToContent();
            }
            catch
            {
                xmlReader.Close();
                xmlReader = null;
                return;
            }

            // keep track of index
            int index = -1;

            try
            {
                // continually read XML Node until end of file
                while (xmlReader.Read())
                {
                    // Only detect Node Elements.
                    if (xmlReader.NodeType != XmlNodeType.Element)
                        continue;

                    if (xmlReader.Name == "file")
                    {
                        index++;
                        fileList[index] = new TransferedFile();
                    }

                    // file name
                    if (xmlReader.Name == "name")
                    {
                        fileList[index].fileName = ReadNodeValue(xmlReader, xmlReader.Name);
                    }
                    // date
                    else if (xmlReader.Name == "date")
                    {
                        // date/time 
                        fileList[index].date = ReadNodeValue(xmlReader, xmlReader.Name);
                    }
                    // file size
                    else if (xmlReader.Name == "fileSize")
                    {
                        fileList[index].fileSize = ReadNodeValue(xmlReader, xmlReader.Name);
                    }
                    else if (xmlReader.Name == "fileType")
                    {
                        fileList[index].fileType = ReadNodeValue(xmlReader, xmlReader.Name);
                    }
                    else if (xmlReader.Name == "transferDirection")
                    {
                        fileList[index].transferDirection = ReadNodeValue(xmlReader, xmlReader.Name);
                    }

                }
            }
            finally
            {
                // clean up XML file, also when a malformed entry throws
                xmlReader.Close();
            }
            xmlReader = null;

        }

        /// <summary>
        /// Returns the last text node before the matching end tag. Any other node type resets it to
        /// null, so a comment after the text yields null. An empty element gives an empty string.
        /// </summary>
        private string ReadNodeValue(XmlTextReader reader, string tag)
        {
            // default value is empty
            string value = string.Empty;

            // an empty element has no end tag to read up to
            if (reader.IsEmptyElement)
                return value;

            // read until the end tag
            while (reader.Read())
            {
                // determine if this is a text or end element
                switch (reader.NodeType)
                {
                    case XmlNodeType.Text:
                        value = reader.Value;
                        break;
                    case XmlNodeType.EndElement:
                        if (tag == reader.Name)
                            return value;
                        break;
                    default:
                        value = null;
                        break;
                }
            }

            return value;
        }

    }
}
