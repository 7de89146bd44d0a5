/*
 * Holds the five text fields of one transfer-history entry; any field that is never assigned stays
 * null.
 */
namespace TransportManager
{
    class TransferedFile
    {
        #region data members
        // keeps track of the file attributes//
        public string fileName;
        public string date;
        public string fileSize;
        public string fileType;
        public string transferDirection;

        #endregion

        #region public methods
        public TransferedFile()
        {
        }
        #endregion
    }
}
