// Stand-in for the cellular modem: a Bluetree (port 6070) or Airlink (port 2332) modem on
// 127.0.0.1 that answers with the readings it is given.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Modem
{
    class Program
    {
        static string kind, rssi, wanIP, modemID, password;

        /// <summary>
        /// Modem.exe bluetree|airlink RSSI WAN_IP ESN:HEX|IMEI:DIGITS PASSWORD
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length != 5 || (args[0] != "bluetree" && args[0] != "airlink"))
            {
                Console.Error.WriteLine("usage: Modem.exe bluetree|airlink RSSI WAN_IP ESN:HEX|IMEI:DIGITS PASSWORD");
                return;
            }
            kind = args[0];
            rssi = args[1];
            wanIP = args[2];
            modemID = args[3].Replace(":", ": ");
            password = args[4];

            TcpListener listener = new TcpListener(IPAddress.Loopback, kind == "bluetree" ? 6070 : 2332);
            listener.Start();
            Console.WriteLine("{0} modem on {1}", kind, listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread session = new Thread(Serve);
                session.IsBackground = true;
                session.Start(client);
            }
        }

        /// <summary>
        /// Password prompt first; once logged in, the replies to the commands the transport manager
        /// sends, in the line formats it parses.
        /// </summary>
        static void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            {
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream());
                writer.AutoFlush = true;
                writer.NewLine = "\r\n";
                bool loggedIn = false;

                writer.Write("Password: ");
                string line;
                while ((line = ReadCommand(reader)) != null)
                {
                    Console.WriteLine("modem <- " + line);
                    if (!loggedIn)
                    {
                        loggedIn = line == password;
                        if (kind == "bluetree")
                            writer.WriteLine(loggedIn ? "PASS" : "WRONG");
                        else
                            writer.WriteLine(loggedIn ? "OK" : "Invalid password");
                    }
                    else if (kind == "bluetree" && line == "AT+BMDIAG")
                        writer.Write("RSSI: " + rssi + " dBm\r\nWAN IP: " + wanIP + ", 255.255.255.0\r\nOK\r\n");
                    else if (kind == "bluetree" && line == "ATI1")
                        writer.Write(modemID + "\r\nOK\r\n");
                    else if (kind == "airlink" && line == "AT*NETRSSI?")
                        writer.Write(rssi + "\r\nOK\r\n");
                    else if (kind == "airlink" && line == "AT*NETIP?")
                        writer.Write(wanIP + "\r\nOK\r\n");
                    else
                        writer.WriteLine("ERROR");
                }
            }
        }

        /// <summary>
        /// The next non-empty line, or null once the client has gone.
        /// </summary>
        static string ReadCommand(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                        return line.Trim();
                }
            }
            catch (IOException)
            {
            }
            return null;
        }
    }
}
