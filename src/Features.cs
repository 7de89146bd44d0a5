/*
 * Keeps a bitmask of enabled features and posts the whole mask to the zulu messaging target as the
 * message parameter. The constructor posts zero before the features ini is parsed. UpdateFeatures
 * sets or clears one feature bit, together with the registered bit, and ClearFeatures deletes the
 * ini and posts zero again. Each public change ends with SendFeatures, so the receiver always gets
 * the full mask rather than a delta.
 */
using System;
using System.IO;
using GalviVia;

namespace TransportManager
{
    class Features
    {
        public enum FeatureType { VNC, WEB, DFT, RTDR_EVENT, JOB_EVENT, WEB_EVENT };
        /// <summary>
        /// Bits of FEATURE_FLAGS: FC_REGISTERED for a wireless capable device, then one bit for
        /// each feature type.
        /// </summary>
        private int features;
        private MessagingManager zulu;

        public Features()
        {
            // defaults to zero
            features = 0;
            zulu = new MessagingManager(TargetApp.zulu);

            SendFeatures();

            GlobalInfo.parseFeaturesIni();
        }

        /// <summary>
        /// Sets the given bits when setBit is true and clears them otherwise; all other bits keep
        /// their value.
        /// </summary>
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

        public void UpdateFeatures(FeatureType type, bool featureStatus)
        {
            // On a device that is not wireless capable the mask is left as it is but is still
            // re-sent. Example: starting from 0, UpdateFeatures(WEB, true) leaves FC_REGISTERED |
            // WEB_ACCESS_ALLOWED set.
            if (GlobalInfo.WirelessCapable())
            {
                SetFeatures(true, (int)FEATURE_FLAGS.FC_REGISTERED);
                if (type == FeatureType.WEB)
                    SetFeatures(featureStatus, (int)FEATURE_FLAGS.WEB_ACCESS_ALLOWED);
                else if (type == FeatureType.VNC)
                    SetFeatures(featureStatus, (int)FEATURE_FLAGS.REMOTE_SERVICE_ALLOWED);
                else if (type == FeatureType.DFT)
                    SetFeatures(featureStatus, (int)FEATURE_FLAGS.DFT_EVENT_ALLOWED);
                else if (type == FeatureType.RTDR_EVENT)
                    SetFeatures(featureStatus, (int)FEATURE_FLAGS.RTDR_EVENT_ALLOWED);
                else if (type == FeatureType.JOB_EVENT)
                    SetFeatures(featureStatus, (int)FEATURE_FLAGS.JOB_EVENT_ALLOWED);
                else if (type == FeatureType.WEB_EVENT)
                    SetFeatures(featureStatus, (int)FEATURE_FLAGS.WEB_EVENT_ALLOWED);
            }
            SendFeatures();
        }

        public void ClearFeatures()
        {
            // The cached mailbox data and the ini file are removed before the mask is zeroed. By
            // the time zero is posted, none of the old state is left on disk.
            MailboxManager.ClearMailboxCache();

            if (File.Exists(GlobalInfo.featuresIniFilePath))
            {
                File.Delete(GlobalInfo.featuresIniFilePath);
            }

            features = 0;
            SendFeatures();
        }
    }
}
