using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("TransportManager")]
[assembly: AssemblyProduct("TransportManager")]

// log records go where App.config says
[assembly: log4net.Config.XmlConfigurator(Watch = false)]

[assembly: InternalsVisibleTo("TransportManager.Tests")]
