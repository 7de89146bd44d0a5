using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GalviVia;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using log4net.Core;

namespace TransportManager
{
    /// <summary>
    /// Category passed as the first argument of each log write, such as TEST for event traces and
    /// ERROR for connection failures.
    /// </summary>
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
