/*
 * Log entry categories, numbered 0 to 7 in declared order, passed first to each log Write call.
 */
namespace TransportManager
{
    public enum MessageHeader
    {
        ERROR,
        DEBUG,
        TRACE,
        TEST,
        MODEM,
        MESSAGE,
        STATUS,
        TRANSFER
    }
}
