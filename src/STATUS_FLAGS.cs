/*
 * Status bits for communication results, each a distinct power of two, so several can be ORed into
 * one value.
 */
using System;

namespace TransportManager
{
    /// <summary>
    /// Comunication success/failure status
    /// </summary>
    [Flags]
    enum STATUS_FLAGS
    {
        SS_INCOMPLETE_TRANSFER = 0x01,
        FC_INCOMPLETE_TRANSFER = 0x02,
        VPN_CONNECTION_FAILURE = 0x04,
        REMOTE_SERVICE_START_FAILURE = 0x08,
        REMOTE_SERVICE_STOP_FAILURE = 0x10,
        REMOTE_SERVICE_ACTIVE = 0x20,             // Remote Service is Already Running
        UNREACHABLE_HOST = 0x40,
        NOT_REGISTERED = 0x80,
        NO_SUPPORT_NETWORK_DEVICE = 0x100,
        REGISTRATION_FAILURE = 0x200,

        /// <summary>
        /// Same value as NOT_REGISTERED alone.
        /// </summary>
        ERRORS = 0x80,
        /// <summary>
        /// 0x47 is 0x40 | 0x04 | 0x02 | 0x01: unreachable host, VPN failure and both incomplete
        /// transfers.
        /// </summary>
        WARNINGS = 0x47
    };
}
