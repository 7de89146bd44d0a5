using System;

namespace TransportManager
{
    /// <summary>
    /// Holds a bit mask of status flags and tells zulu only when the mask actually changes.
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Status bits set by name: SLINGSHOT while the device is not registered, NO_TMV_REQ when a
        /// registration request failed.
        /// </summary>
        public enum Flag
        {
            SLINGSHOT = (int)STATUS_FLAGS.NOT_REGISTERED,
            NO_TMV_REQ = (int)STATUS_FLAGS.REGISTRATION_FAILURE
        }

        private int status = 0;
        MessagingManager zulu = new MessagingManager(TargetApp.zulu);

        public Status() { }

        /// <summary>
        /// set or unset a bit in the status
        /// </summary>
        /// <param name="isSetBit">true to set the bit, false to unset the bit</param>
        /// <param name="flag">bit to set or unset</param>
        public void SetStatus(bool isSetBit, int flag)
        {
            // get current status so that we can compare if it is the same after assertion or de-assertion of the bit
            int currentStatus = status;

            // Setting a bit that is already set, or clearing one that is already clear, leaves the
            // status unchanged, so no message is posted.
            if (isSetBit)
                status |= flag;     // set bit
            else
                status &= ~flag;    // unset bit

            // if current status is not the same as previous, notify recipients
            if (currentStatus != status)
                SendStatus();

        }

        /// <summary>
        /// sends the current status by posting messages to parent process zulu 
        /// </summary>
        public void SendStatus()
        {
            // send status to zulu for wireless icon color update and vnc warning
            zulu.PostMsg(44551u, (IntPtr)status);
        }

        /// <summary>
        /// get the current status 
        /// </summary>
        /// <returns>the current status as an integer</returns>
        public int GetStatus()
        {
            return status;
        }

    }
}
