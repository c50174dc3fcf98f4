/*
 * Runs a loopback HTTP server that serves byte arrays registered under a name, so download code
 * can be tested against answers that are ranged, failing, slow or chunked. The constructor picks a
 * port, starts the listener and launches the accept loop. Each request is then answered on its own
 * task, which reads the file table under the same lock that Add takes. FailRange,
 * DelayRangeMilliseconds and Chunked are read for each request, so a test can change them between
 * downloads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex.Tests.D
{
    /// <summary>
    /// Serves in-memory files on 127.0.0.1 with byte ranges, logs every request's Range header,
    /// and answers 500 where FailRange says so. With Chunked set it ignores Range and answers
    /// chunked, with no Content-Length.
    /// </summary>
    public sealed class LocalFileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

        public string BaseUrl { get; }
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();
        public Func<long, bool> FailRange { get; set; } = _ => false;
        public Func<long, int> DelayRangeMilliseconds { get; set; } = _ => 0;
        public bool Chunked { get; set; }

        public LocalFileServer()
        {
            // Binding to port 0 lets the OS choose a free loopback port. The probe is stopped so
            // that the HttpListener prefix can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // Accepting runs in the background, and the constructor returns as soon as the
            // listener has started.
            _ = Task.Run(ServeAsync);
        }

        public string Add(string name, byte[] content)
        {
            lock (_files)
                _files[name] = content;
            return BaseUrl + name;
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose stops the listener, and the catch ends the
                // loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Each request runs on its own task, so a delayed range does not hold up the
                // others.
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var name = context.Request.Url.AbsolutePath.TrimStart('/');
                var range = context.Request.Headers["Range"];
                Requests.Enqueue($"{context.Request.HttpMethod} {name} {range}");
                byte[] content;
                lock (_files)
                    _files.TryGetValue(name, out content);
                if (content == null)
                {
                    response.StatusCode = 404;
                    return;
                }

                // Without a Range header, or when Chunked is set, the whole file is sent: for 1000
                // bytes, start is 0 and end is 999.
                long start = 0, end = content.Length - 1;
                if (range != null && !Chunked)
                {
                    // Expects the form bytes=a-b, with the end clamped to the last byte. On 1000
                    // bytes, bytes=200-1999 gives 200-999, Content-Range bytes 200-999/1000 and a
                    // length of 800.
                    var bounds = range.Substring("bytes=".Length).Split('-').Select(long.Parse).ToArray();
                    (start, end) = (bounds[0], Math.Min(bounds[1], content.Length - 1));
                    // Both hooks receive the range start, so a test can pick out one chunk by its
                    // offset.
                    if (FailRange(start))
                    {
                        response.StatusCode = 500;
                        return;
                    }
                    Thread.Sleep(DelayRangeMilliseconds(start));
                    response.StatusCode = 206;
                    response.Headers["Content-Range"] = $"bytes {start}-{end}/{content.Length}";
                }

                if (Chunked)
                    response.SendChunked = true;
                else
                    response.ContentLength64 = end - start + 1;
                // A HEAD request gets the status and length headers but no body.
                if (context.Request.HttpMethod != "HEAD")
                    response.OutputStream.Write(content, (int)start, (int)(end - start + 1));
            }
            finally
            {
                // Closing in finally ends every response, including the 404 and 500 paths that
                // return early.
                response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
