/*
 * Starts an HttpListener on a free loopback port and, on a background thread, passes each request
 * in turn to the handler, then closes its response. Dispose closes the listener, which makes the
 * waiting GetContext throw and ends the thread through the empty catch.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BatchToolUpdate.Tests
{
    /// <summary>
    /// 测试用的本机 HTTP 服务，依次把请求交给 handle
    /// </summary>
    class TestServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

        public TestServer(Action<HttpListenerContext> handle)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // Requests are served one at a time, so a blocking handler holds up the
                        // rest, and an exception from it also ends the loop.
                        handle(context);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 本机空闲端口
        /// </summary>
        public static int FreePort()
        {
            // Port 0 makes the system choose; the port is freed again before it is returned.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
