/*
 * Feature bits, each a distinct power of two, so one integer can hold several features at once.
 */
namespace TransportManager
{
    // feature flag register
    enum FEATURE_FLAGS
    {
        FC_REGISTERED = 0x01,
        WEB_ACCESS_ALLOWED = 0x02,
        REMOTE_SERVICE_ALLOWED = 0x04,
        DFT_EVENT_ALLOWED = 0x08,
        RTDR_EVENT_ALLOWED = 0x10,
        JOB_EVENT_ALLOWED = 0x20,
        WEB_EVENT_ALLOWED = 0x40
    }
}
