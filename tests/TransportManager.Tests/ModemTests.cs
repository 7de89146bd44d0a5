using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GalviVia;
using WindowsMessages;
using Xunit;

namespace TransportManager.Tests
{
    /// <summary>
    /// The modem at the settings' address, its readings and the comm status.
    /// </summary>
    public class ModemTests
    {
        /// <summary>
        /// A modem on 127.0.0.1 that prompts for the password, then answers each command with
        /// reply(command); stop it with Stop().
        /// </summary>
        static TcpListener Modem(int port, Func<string, string> reply)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // The accept loop runs until Stop makes AcceptTcpClient throw, and the empty catch
            // then ends the thread.
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            StreamReader reader = new StreamReader(client.GetStream());
                            StreamWriter writer = new StreamWriter(client.GetStream());
                            // Without AutoFlush the prompt and replies would stay in the writer's
                            // buffer, and the client would wait for text that never arrives.
                            writer.AutoFlush = true;
                            writer.Write("Password: ");
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Empty lines get no reply, so only real commands are answered.
                                if (line.Length > 0)
                                    writer.Write(reply(line));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            // A background thread does not keep the test process alive if a listener is never
            // stopped.
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        /// <summary>
        /// WirelessModem.Connect at the settings' address 127.0.0.1, then the modem stops.
        /// </summary>
        static void Connect(TcpListener modem, out string code, out int signal, out string id)
        {
            Device.WriteSettings("<privateIpAddr>127.0.0.1</privateIpAddr>");
            // Reloading the settings makes GlobalInfo.settings see the address just written.
            GlobalInfo.settings = new SettingsXML();
            code = string.Empty;
            signal = 0;
            id = string.Empty;
            try
            {
                WirelessModem.Connect(ref code, ref signal, ref id);
            }
            finally
            {
                // Sits in finally so the modem stops even when Connect throws, which frees the
                // port for the next test.
                WirelessModem.StopModem();
                modem.Stop();
            }
        }

        [Fact]
        public void ABluetreeModemGivesSignalAccessCodeAndID()
        {
            TcpListener modem = Modem(WirelessModemBluetree.BLUETREE_PORT, command =>
                command == "<MODEM_PASSWORD>" ? "PASS\r\n"
                : command == "AT+BMDIAG" ? "RSSI: -75 dBm\r\nWAN IP: 166.130.12.34, 255.255.255.0\r\nOK\r\n"
                : command == "ATI1" ? "ESN: 80ABCDEF\r\nOK\r\n" : "ERROR\r\n");
            string code, id;
            int signal;
            Connect(modem, out code, out signal, out id);

            Assert.Equal(-75, signal);
            Assert.Equal("MU10-S8HZ", code);
            // 12811259375 is 128 followed by 11259375, the decimal values of the ESN's hex 80 and
            // ABCDEF.
            Assert.Equal("12811259375", id);
        }

        [Fact]
        public void AnAirlinkModemAnswersWhenNoBluetreeDoes()
        {
            // Only the Airlink port listens here, so Connect has to move on from Bluetree to
            // Airlink to get these readings.
            TcpListener modem = Modem(WirelessModemAirlink.AIRLINK_PORT, command =>
                command == "AT*NETRSSI?" ? "-88\r\nOK\r\n"
                : command == "AT*NETIP?" ? "10.0.0.1\r\nOK\r\n" : "OK\r\n");
            string code, id;
            int signal;
            Connect(modem, out code, out signal, out id);

            Assert.Equal(-88, signal);
            Assert.Equal("1800-008J", code);
            // No command here returns an ID, so the ID stays empty.
            Assert.Equal("", id);
        }

        [Fact]
        public void RepliesWithCharactersBeyondASCIIKeepTheirLength()
        {
            TcpListener modem = Modem(WirelessModemBluetree.BLUETREE_PORT, command => "Réseau: OK\r\n");
            try
            {
                Assert.True(SocketManager.ConnectSocket("127.0.0.1", WirelessModemBluetree.BLUETREE_PORT.ToString()));
                string prompt = "", reply = "";
                // GetMessage may return only part of what has arrived, so the text is gathered
                // until the prompt, and later the OK, shows up.
                Device.WaitFor(() => (prompt += SocketManager.GetMessage()).Length > 0, "the prompt");
                SocketManager.SendMessage("AT");
                Device.WaitFor(() => (reply += SocketManager.GetMessage()).Contains("OK"), "the reply");

                // An exact match shows that é was neither dropped nor split into extra characters.
                Assert.Equal("Réseau: OK\r\n", reply);
            }
            finally
            {
                SocketManager.DisconnectSocket();
                modem.Stop();
            }
        }

        [Fact]
        public void AccessCodesRejectBadAddresses()
        {
            WirelessModemBluetree modem = new WirelessModemBluetree();
            string code = "";

            // Each failure has its own code: empty gives Error-001, three octets give Error-002,
            // and an octet of 256 gives Error-003.
            Assert.False(modem.ValidateIP("", ref code));
            Assert.Equal("Error-001", code);
            Assert.False(modem.ValidateIP("10.1.1", ref code));
            Assert.Equal("Error-002", code);
            Assert.False(modem.ValidateIP("10.1.256.1", ref code));
            Assert.Equal("Error-003", code);
            // Five octets also fail the octet count, so the access code is that error text.
            Assert.Equal("Error-002", modem.GetRemoteAccessCode("1.2.3.4.5"));
        }

        [Fact]
        public void ModemIDsFromESNAndIMEILines()
        {
            WirelessModemBluetree modem = new WirelessModemBluetree();

            Assert.Equal("12811259375", modem.ParseForESN("ESN: 80ABCDEF"));
            // G is not a hex digit, so this ESN yields no ID.
            Assert.Equal("", modem.ParseForESN("ESN: 80ABCDEG"));
            Assert.Equal("356938035643809", modem.ParseForIMEI("IMEI: 356938035643809"));
            Assert.Equal("", modem.ParseForIMEI("IMEI:"));
        }

        [Fact]
        public void ReadingsOutsideTheBoundsCountAsLostSignal()
        {
            // The reply lambda reads rssi each time it runs, so changing rssi below changes the
            // modem's next reading.
            string rssi = "-110";
            TcpListener modem = Modem(WirelessModemBluetree.BLUETREE_PORT, command =>
                command == "<MODEM_PASSWORD>" ? "PASS\r\n"
                : command == "AT+BMDIAG" ? "RSSI: " + rssi + " dBm\r\nWAN IP: 166.130.12.34, 255.255.255.0\r\nOK\r\n"
                : "IMEI: 356938035643809\r\nOK\r\n");
            try
            {
                using (RegisteredDevice device = new RegisteredDevice("<signalStrengthPoll>1</signalStrengthPoll>"))
                using (Zulu zulu = new Zulu())
                {
                    device.Form.Post(WM.SIGNAL_STRENGTH_START_FCA_TM);
                    foreach (string reading in new[] { "-110", "-111", "-30", "-29" })
                    {
                        rssi = reading;
                        // Readings from -110 to -30 are posted as they are, while -111 and -29 are
                        // posted as -130.
                        string posted = int.Parse(reading) < -110 || int.Parse(reading) > -30 ? "-130" : reading;
                        int before = zulu.Received.Length;
                        // Waits up to 50 rounds of 100 ms and pumps the form's messages so its
                        // poll can run; Skip(before) ignores postings from earlier readings.
                        for (int i = 0; i < 50 && !zulu.Received.Skip(before).Contains("44552 " + posted + " 0"); i++)
                        {
                            Application.DoEvents();
                            Thread.Sleep(100);
                        }
                        Assert.Contains("44552 " + posted + " 0", zulu.Received.Skip(before));
                    }
                    device.Form.Post(WM.SIGNAL_STRENGTH_STOP_FCA_TM);

                    // The poll also saves the access code into the settings file, and the modem ID
                    // taken from the IMEI reply.
                    Assert.Contains("<remoteServiceCode>MU10-S8HZ</remoteServiceCode>", File.ReadAllText(Device.SettingsFile));
                    Assert.Contains("<modem-id>356938035643809</modem-id>", File.ReadAllText(Device.SettingsFile));
                }
            }
            finally
            {
                WirelessModem.StopModem();
                modem.Stop();
            }
        }
    }
}
