/*
 * Gives tests a scripted HTTP endpoint, or a CONNECT proxy, on a loopback port the OS picks. The
 * constructor starts listening, and an accept loop serves each connection on its own task. Each
 * request is queued in Received before any reply is written, so it is there once the caller has
 * its answer. Status, Reply and TunnelPort are plain fields read while serving, so tests set them
 * before the request they should affect. Dispose stops the listener and so ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace tgMdk.Tests
{
    /// <summary>
    /// A listener on 127.0.0.1 that records each HTTP request it gets and answers with Status and Reply.
    /// With TunnelPort set it acts as a proxy: it answers CONNECT with Status and, on 200, tunnels to that port.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        public int Status = 200;
        public string Reply = "{}";
        public int? TunnelPort;

        public LocalServer()
        {
            _listener.Start();
            _ = Accept();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                // Once Dispose stops the listener the pending accept throws, and the loop ends
                // here.
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var request = await ReadRequest(stream);
                // Closed or non-HTTP connections are dropped unanswered and unrecorded.
                if (request == null) return;
                Received.Enqueue(request);
                if (TunnelPort != null)
                {
                    await Write(stream, "HTTP/1.0 " + Status + " Proxy\r\n\r\n");
                    // Any status but 200 closes the connection after the status line, refusing the
                    // tunnel.
                    if (Status != 200) return;
                    using (var target = new TcpClient())
                    {
                        await target.ConnectAsync(IPAddress.Loopback, TunnelPort.Value);
                        // The tunnel ends when either copy finishes, and then both sockets are
                        // disposed.
                        await Task.WhenAny(stream.CopyToAsync(target.GetStream()), target.GetStream().CopyToAsync(stream));
                    }
                    return;
                }
                var body = Encoding.UTF8.GetBytes(Reply);
                // Content-Length counts the UTF-8 bytes of Reply, not its characters.
                await Write(stream, "HTTP/1.1 " + Status + " Test\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(body, 0, body.Length);
            }
        }

        /// <summary>Head and body of one request; null for what is not HTTP (e.g. a TLS hello).</summary>
        private static async Task<string> ReadRequest(Stream stream)
        {
            var data = new MemoryStream();
            var buffer = new byte[4096];
            int end = -1, length = 0;
            // Reads until the blank line is found and the data holds the head, the four terminator
            // bytes and Content-Length body bytes; e.g. a terminator at 100 with length 20 needs
            // 124 bytes.
            while (end < 0 || data.Length < end + 4 + length)
            {
                var read = await stream.ReadAsync(buffer, 0, buffer.Length);
                // A first byte that is not a letter, as in a TLS hello, marks non-HTTP input.
                if (read == 0 || (data.Length == 0 && !char.IsLetter((char)buffer[0]))) return null;
                data.Write(buffer, 0, read);
                if (end >= 0) continue;
                var text = Encoding.UTF8.GetString(data.ToArray());
                end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                foreach (var line in text.Substring(0, Math.Max(end, 0)).Split("\r\n"))
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    {
                        length = int.Parse(line.Substring(15).Trim());
                    }
                }
            }
            return Encoding.UTF8.GetString(data.ToArray());
        }

        private static Task Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
