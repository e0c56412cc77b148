/*
 * Wraps one TcpClient for a single request and response exchange with a host. Calls go in the
 * order Connect, Transmit, Receive, Disconnect; Transmit and Receive use the client Connect
 * created and throw NullReferenceException before it or after Disconnect. An answer is complete
 * when the host closes the connection, since no length header is read.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    // ***************************************************************************************
    // *** HOST CONNECTION OVER TCP | one request out, the host's answer back until it closes
    // ***************************************************************************************
    public class HostCommsTcpClient
    {
        private int _timeoutSeconds;
        private TcpClient _tcpClient;

        // ***************************************************************************************
        public HostCommsTcpClient(int timeoutSeconds, bool useSsl, bool useLengthHeader)
        {
            // *** BUILT FOR PLAIN TCP ONLY, THE MESSAGE CARRYING ITS OWN LENGTH ***
            if (useSsl || useLengthHeader)
                throw new NotSupportedException("HostCommsTcpClient: SSL and length headers are not built");

            // Kept in seconds and turned into milliseconds at each Connect.
            _timeoutSeconds = timeoutSeconds;
        }

        // ***************************************************************************************
        public bool Connect(string hostAddress, int hostPort, string sslServer)
        {
            // Closes any previous connection first, so repeated Connect calls do not leave the old
            // socket open.
            Disconnect();

            _tcpClient = new TcpClient();
            // E.g. 30 seconds becomes 30000 ms for each read and write; 0 gives TcpClient's
            // infinite wait.
            _tcpClient.ReceiveTimeout = _timeoutSeconds * 1000;
            _tcpClient.SendTimeout = _timeoutSeconds * 1000;
            // A refused or unreachable host makes this throw SocketException instead of returning
            // false.
            _tcpClient.Connect(hostAddress, hostPort);

            return _tcpClient.Connected;
        }

        // ***************************************************************************************
        public bool Transmit(byte[] hostRequest)
        {
            _tcpClient.GetStream().Write(hostRequest, 0, hostRequest.Length);
            // Write either sends every byte or throws, so the result is always true and failures
            // arrive as exceptions.
            return true;
        }

        // ***************************************************************************************
        public byte[] Receive()
        {
            NetworkStream stream = _tcpClient.GetStream();
            MemoryStream response = new MemoryStream();
            byte[] buffer = new byte[4096];

            // *** READ UNTIL THE HOST CLOSES; A TIME-OUT ENDS THE ANSWER ONLY IF ONE HAS BEGUN ***
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    response.Write(buffer, 0, count);
            }
            catch (IOException)
            {
                // A read time-out arrives as IOException; it is passed up only when nothing has
                // arrived yet.
                if (response.Length == 0)
                    throw;
            }

            // Covers a host that closes without sending anything, where the first Read returns 0.
            if (response.Length == 0)
                throw new IOException("Host closed the connection without a response");

            return response.ToArray();
        }

        // ***************************************************************************************
        public void Disconnect()
        {
            if (_tcpClient != null)
                _tcpClient.Close();

            // Clearing the field lets Disconnect run again without effect and makes ToString
            // report not connected.
            _tcpClient = null;
        }

        // ***************************************************************************************
        public override string ToString()
        {
            if ((_tcpClient == null) || (_tcpClient.Connected == false))
                return "TCP not connected";

            return "TCP " + _tcpClient.Client.LocalEndPoint + " -> " + _tcpClient.Client.RemoteEndPoint;
        }
    }
}
