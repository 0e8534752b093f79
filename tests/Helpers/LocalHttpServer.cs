/*
 * Runs an HTTP server on a free loopback port and answers requests on a background task until it
 * is disposed. The constructor picks a port, binds an HttpListener to it and then starts Serve.
 * Serve takes one request at a time. It records each request in Requests, asks the handler for a
 * status and body, and sends the body back as UTF-8 JSON. Dispose closes the listener, which makes
 * the pending wait in Serve throw and ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace BeldaRen.Tests.Helpers
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that answers each request with the handler's status and body and
    /// records what it received.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        /// <summary>
        /// One request as Serve read it; Authorization is null when the request has no such header.
        /// </summary>
        public class Received
        {
            public string Method;
            public string Path;
            public string Authorization;
            public string Body;
            public System.Collections.Specialized.NameValueCollection Headers;
        }

        private HttpListener listener;
        private readonly Func<Received, (int Status, string Body)> handler;
        /// <summary>
        /// Requests are added in arrival order and before the handler runs, so a test can inspect
        /// the request the handler is answering.
        /// </summary>
        public readonly ConcurrentQueue<Received> Requests = new ConcurrentQueue<Received>();
        public string BaseUrl { get; }

        public LocalHttpServer(Func<Received, (int Status, string Body)> handler)
        {
            this.handler = handler;
            // Another test may bind the probed port before the listener does: probe again then.
            for (var attempt = 1; ; attempt++)
            {
                // Port 0 makes the OS choose a free port; the probe is stopped at once so the
                // listener can bind that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUrl = $"http://127.0.0.1:{port}";
                listener = new HttpListener();
                // HttpListener prefixes must end with a slash.
                listener.Prefixes.Add(BaseUrl + "/");
                try
                {
                    // Attempts 1 to 4 swallow a bind failure and probe a new port; the fifth
                    // failure leaves the constructor.
                    listener.Start();
                    break;
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                }
            }

            // The constructor returns as soon as the listener is started, without waiting for a
            // request.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Each request is answered completely before the next one is awaited, so the
                    // handler never runs twice at once.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Once Dispose closes the listener, this call throws, and returning here ends
                    // the serving task quietly.
                    return;
                }

                var received = new Received
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.PathAndQuery,
                    Authorization = context.Request.Headers["Authorization"],
                    Headers = context.Request.Headers,
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd()
                };
                Requests.Enqueue(received);
                var (status, body) = handler(received);
                // A null body from the handler is sent as an empty response.
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                // Closing the response sends it to the client and frees the context.
                context.Response.Close();
            }
        }

        // Close alone: Stop before it would let Close bind the freed port once more, which fails
        // when another test holds the port by then.
        public void Dispose()
        {
            listener.Close();
        }
    }
}
