/*
 * Network helpers shared by the tests: finding a free loopback port, waiting until something
 * accepts connections on a port, and making a blocking GET to 127.0.0.1.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace UWPAppTuner.Tests
{
    internal static class TestNetwork
    {
        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port, and the listener is stopped
            // right away so the caller can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void WaitForPort(int port)
        {
            // Tries up to 100 connects 100 ms apart, about ten seconds in all, and returns without
            // error if none succeeds.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// The status code and body of a GET to 127.0.0.1, or null when nothing answers.
        /// </summary>
        public static Tuple<int, String> Get(int port, String path)
        {
            using (HttpClient client = new HttpClient())
            {
                // Sends Connection: close, so the server ends the connection after each reply.
                client.DefaultRequestHeaders.ConnectionClose = true;
                client.Timeout = TimeSpan.FromSeconds(10);
                try
                {
                    // .Result blocks the calling thread, and failures arrive wrapped in an
                    // AggregateException.
                    HttpResponseMessage response = client.GetAsync("http://127.0.0.1:" + port + path).Result;
                    return Tuple.Create((int)response.StatusCode, response.Content.ReadAsStringAsync().Result);
                }
                catch (AggregateException e) when (e.InnerException is HttpRequestException)
                {
                    return null;
                }
            }
        }
    }
}
