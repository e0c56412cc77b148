/*
 * Plays the host on a loopback port the OS picks. The constructor queues the answers as bytes,
 * starts listening and runs Serve on a pool thread, which takes one connection at a time, records
 * its request as hex and writes the next queued answer. Tests read Port to aim the driver, build
 * answers with Answer and Tlv, and use ClosedPort when nothing should answer. Answers go out one
 * per connection in queue order, so a job that opens several connections must queue them in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers.ULTLV.Tests
{
    // ***************************************************************************************
    // *** LOOPBACK HOST | records each request and answers it with the test's next answer, then
    // *** closes; once the answers run out it closes without one
    // ***************************************************************************************
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port; Port reads the chosen one after Start has run.
        /// </summary>
        private TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private Queue<byte[]> _answers = new Queue<byte[]>();

        /// <summary>
        /// Filled on the Serve thread with one upper-case hex string per connection, in arrival
        /// order; tests read it after the driver call has returned.
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        // ***************************************************************************************
        public TestHost(params string[] answers)
        {
            // Answers are queued before Serve starts, so the first connection finds its answer; a
            // string that is not even-length hex throws here.
            foreach (string answer in answers)
                _answers.Enqueue(Convert.FromHexString(answer));

            _listener.Start();
            Task.Run(Serve);
        }

        // ***************************************************************************************
        public int Port
        {
            get
            {
                return ((IPEndPoint)_listener.LocalEndpoint).Port;
            }
        }

        // ***************************************************************************************
        public static string Answer(string messageTypeId, string tags)
        {
            // The length is the tag bytes, half the hex characters, as four hex digits. Tags
            // 8A03303030 are ten characters, so Answer("0210", those tags) gives 02100005 followed
            // by the tags.
            return messageTypeId + (tags.Length / 2).ToString("X4") + tags;
        }

        // ***************************************************************************************
        public static string Tlv(string tag, string asciiValue)
        {
            // Gives the tag, a one-byte length of the ASCII value, then its bytes in hex:
            // Tlv("89", "123456") gives 89, then 06, then twelve hex characters.
            return tag + asciiValue.Length.ToString("X2") + Convert.ToHexString(Encoding.ASCII.GetBytes(asciiValue));
        }

        // ***************************************************************************************
        public static int ClosedPort()
        {
            // Binding port 0 and stopping at once yields a port with nothing listening, so a
            // driver connecting there is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            return port;
        }

        // ***************************************************************************************
        private void Serve()
        {
            while (true)
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                {
                    // *** THE DRIVER WRITES EACH REQUEST AT ONCE ***
                    NetworkStream stream = client.GetStream();
                    byte[] request = new byte[4096];
                    // A single Read takes whatever has arrived, up to 4096 bytes.
                    int length = stream.Read(request, 0, request.Length);
                    Requests.Add(Convert.ToHexString(request, 0, length));

                    // With no answer left, the using block closes the connection without writing
                    // anything.
                    if (_answers.Count > 0)
                    {
                        byte[] answer = _answers.Dequeue();
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            }
        }

        // ***************************************************************************************
        public void Dispose()
        {
            // Stopping the listener makes the pending AcceptTcpClient throw, which ends Serve's
            // loop.
            _listener.Stop();
        }
    }
}
