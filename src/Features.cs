using System;
using System.IO;
using GalviVia;

namespace TransportManager
{
    class Features
    {
        public enum FeatureType { VNC, WEB, DFT, RTDR_EVENT, JOB_EVENT, WEB_EVENT };
        /// <summary>
        /// Bit flags: 0x01 wireless capable, 0x02 WEB, 0x04 VNC, 0x08 DFT, 0x10 RTDR_EVENT, 0x20
        /// JOB_EVENT, 0x40 WEB_EVENT.
        /// </summary>
        private int features;
        private MessagingManager zulu;

        public Features()
        {
            // defaults to zero
            features = 0;
            zulu = new MessagingManager(TargetApp.zulu);

            // Posts the all-zero mask before the ini file is parsed.
            SendFeatures();

            GlobalInfo.parseFeaturesIni();
        }

        private void SetFeatures(bool setBit, int flag)
        {
            if (setBit)
                features |= flag;
            else
                features &= ~flag;

        }

        public void SendFeatures()
        {
            zulu.PostMsg(44556u, (IntPtr)features);
        }

        /// <summary>
        /// On a device that is not wireless capable, nothing changes, but the current mask is still
        /// posted.
        /// </summary>
        public void UpdateFeatures(FeatureType type, bool featureStatus)
        {
            if (GlobalInfo.WirelessCapable())
            {
                SetFeatures(true, 0x01);
                if (type == FeatureType.WEB)
                    SetFeatures(featureStatus, 0x02);
                else if (type == FeatureType.VNC)
                    SetFeatures(featureStatus, 0x04);
                else if (type == FeatureType.DFT)
                    SetFeatures(featureStatus, 0x08);
                else if (type == FeatureType.RTDR_EVENT)
                    SetFeatures(featureStatus, 0x10);
                else if (type == FeatureType.JOB_EVENT)
                    SetFeatures(featureStatus, 0x20);
                else if (type == FeatureType.WEB_EVENT)
                    SetFeatures(featureStatus, 0x40);
            }
            SendFeatures();
        }

        public void ClearFeatures()
        {
            MailboxManager.ClearMailboxCache();

            if (File.Exists(GlobalInfo.featuresIniFilePath))
            {
                File.Delete(GlobalInfo.featuresIniFilePath);
            }

            // Clears every bit, including the capability bit, and posts the zero mask.
            features = 0;
            SendFeatures();
        }
    }
}
