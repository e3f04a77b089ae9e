/*
 * Serves the tests' files over HTTP on a loopback port picked at construction. ServeAsync runs in
 * the background from the constructor. It answers one request at a time from the Files map and
 * records each request's path and headers in Requests, until Dispose closes the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Tests
{
    /// <summary>
    /// A static file server on 127.0.0.1 for the tests: serves the bytes put under a path, 404
    /// otherwise, and keeps the headers of every request.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public TestServer()
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped at once so
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseAddress = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            // The loop is not awaited, because it runs for the server's lifetime.
            Task.Run(ServeAsync);
        }

        public string BaseAddress { get; }

        public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

        public ConcurrentQueue<KeyValuePair<string, NameValueCollection>> Requests { get; } = new ConcurrentQueue<KeyValuePair<string, NameValueCollection>>();

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes the pending GetContextAsync throw, which ends the
                    // loop.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                string path = context.Request.Url.AbsolutePath;
                // The request is recorded before the lookup, so requests that get a 404 are kept
                // too.
                Requests.Enqueue(new KeyValuePair<string, NameValueCollection>(path, context.Request.Headers));
                if (Files.TryGetValue(path, out byte[] body))
                {
                    // Setting the length before writing sends the body with a fixed
                    // Content-Length.
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                // Closing the response completes it; without this the client keeps waiting.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
