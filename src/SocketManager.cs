using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace TransportManager
{
    /// <summary>
    /// All members are static, so a single socket is shared by the whole process.
    /// </summary>
    class SocketManager
    {
        private static Socket mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        private static TMLog log = TMLog.Logger;

        public static bool IsSocketConnected()
        {
            if (mySocket != null)
                return mySocket.Connected;

            return false;
        }

        public static bool ConnectSocket(string ipAddress, string port)
        {
            string methodName = new StackTrace().GetFrame(0).GetMethod().Name;

            bool connected = false;

            log.Write(MessageHeader.MODEM, "enter socket connect", methodName);

            // insure port and ip address are valid
            if (ipAddress != null && port != null)
            {
                // attempt to connect to the server IP
                try
                {
                    // A new socket is made for each attempt because a closed .NET Socket cannot be
                    // reused; the one before is closed first.
                    mySocket.Close();
                    mySocket = new Socket(
                        AddressFamily.InterNetwork,
                        SocketType.Stream,
                        ProtocolType.Tcp);

                    Int32 portNum = Convert.ToInt32(port, 10);
                    IPAddress remoteIPAddress = IPAddress.Parse(ipAddress);
                    IPEndPoint endpoint = new IPEndPoint(remoteIPAddress, portNum);

                    mySocket.Connect(endpoint);

                    // return connect status
                    connected = IsSocketConnected();
                }
                catch (Exception ex)
                {
                    log.Write(MessageHeader.ERROR, ex.Message, methodName);
                    connected = false;
                }
            }

            return connected;
        }

        public static void DisconnectSocket()
        {
            string methodName = new StackTrace().GetFrame(0).GetMethod().Name;
            if (mySocket != null)
            {
                if (mySocket.Connected)
                {
                    // if modem is disconnected proceed with TCP shut down
                    log.Write(MessageHeader.MODEM, "modem connected, disconnect and close socket", methodName);
                    try
                    {
                        // Shutdown can throw if the peer is already gone; that is logged and the
                        // socket is still closed.
                        mySocket.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException ex)
                    {
                        log.Write(MessageHeader.ERROR, ex.Message, methodName);
                    }
                }

                // close socket, connected or not
                mySocket.Close();
            }
            else
            {
                log.Write(MessageHeader.MODEM, "socket is not initialized", methodName);
            }
        }

        /// <summary>
        /// Appends CRLF as the message terminator and sends ASCII, so non-ASCII characters become
        /// '?'.
        /// </summary>
        public static bool SendMessage(string message)
        {
            string methodName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                // if device is connected then proceed with message transmission
                if (mySocket.Connected)
                {
                    log.Write(MessageHeader.MODEM, "Sending Message [" + message.Replace("\r\n", " ") + "]", methodName);

                    // convert string to byte array
                    byte[] byteMessage = Encoding.ASCII.GetBytes(message + "\r\n");

                    // send message (blocking call - returns the # of bytes sent)
                    mySocket.Send(byteMessage);
                }
                else
                {
                    log.Write(MessageHeader.MODEM, "fail to send message, socket not connected", methodName);
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.Write(MessageHeader.ERROR, ex.Message, methodName);
                return false;
            }

            return true;
        }

        public static string GetMessage()
        {
            string methodName = new StackTrace().GetFrame(0).GetMethod().Name;
            try
            {
                int bytesReceived;
                // byte array
                Byte[] byteContainer = new Byte[1024];
                // must be long enough to hold minimum number of bytes to describe a message in ASCII
                if (mySocket.Available > 1)
                    bytesReceived = mySocket.Receive(byteContainer);
                else
                    return String.Empty;

                // convert byte array to string for potential readback storage
                char[] charContainer = new Char[bytesReceived];
                Decoder convert = Encoding.UTF8.GetDecoder();
                // A multibyte character cut at the buffer end is dropped because the decoder is
                // discarded after each call.
                int chars = convert.GetChars(byteContainer, 0, bytesReceived, charContainer, 0);

                String sContainer = new String(charContainer, 0, chars);

                // in case we receive multiple \r\n messages at once, find \r\n delimeters
                string[] splitter = new string[] { "\r\n" };

                // split multiple messages received into this array for easier parsing
                string[] msgs = sContainer.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                // cycle through received messages
                foreach (string msg in msgs)
                    log.Write(MessageHeader.MODEM, "received [" + msg + "]", methodName);

                // hand off all received messages for processing
                return sContainer;
            }
            catch (Exception ex)
            {
                log.Write(MessageHeader.ERROR, ex.Message, methodName);
                return String.Empty;
            }
        }
    } 
}
