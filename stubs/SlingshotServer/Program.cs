// Stand-in for the registration server: HTTP on 127.0.0.1, GET /registration registers a device
// in the broker folder that the messaging library stand-in reads.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace SlingshotServer
{
    class Program
    {
        /// <summary>
        /// SlingshotServer.exe PORT BROKER_FOLDER
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SlingshotServer.exe PORT BROKER_FOLDER");
                return;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("registration server on http://127.0.0.1:" + args[0] + "/");
            Random random = new Random();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string reply = null;

                if (request.HttpMethod == "GET" && request.Url.AbsolutePath.Trim('/') == "registration")
                {
                    string deviceID = request.QueryString["deviceID"];
                    if (string.IsNullOrEmpty(deviceID))
                        deviceID = "FC" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
                    string regCode = random.Next(100000, 1000000).ToString();
                    string brokerPass = Guid.NewGuid().ToString("N");

                    string deviceFolder = Path.Combine(args[1], deviceID);
                    foreach (string folder in new string[] { "features", "webpages", "files", "sent", "uploads" })
                        Directory.CreateDirectory(Path.Combine(deviceFolder, folder));
                    File.WriteAllText(Path.Combine(deviceFolder, "password"), brokerPass);

                    reply = regCode + "\r\n" + deviceID + "\r\n" + brokerPass;
                    Console.WriteLine("registered {0} ({1} {2}), code {3}", deviceID, request.QueryString["platform"], request.QueryString["version"], regCode);
                }

                byte[] body = Encoding.ASCII.GetBytes(reply ?? "not found");
                context.Response.StatusCode = reply == null ? 404 : 200;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
