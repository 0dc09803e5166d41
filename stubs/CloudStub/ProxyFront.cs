// Part of the stand-in server (see StubServer.cs): in proxy mode, the server answers on its port as
// a proxy. HttpListener refuses a request for a host it does not listen on, so this front takes
// each request, answers 407 to one without the proxy credentials, and hands the rest to the
// HttpListener on an inner port, in origin form, one request per connection.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CloudStub
{
    public class ProxyFront
    {
        private static readonly Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
        private readonly TcpListener listener;
        private readonly int innerPort;
        private readonly string expected;

        public ProxyFront(int port, int innerPort, string userName, string password)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.innerPort = innerPort;
            expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(state => Serve(client));
                }
            }) { IsBackground = true, Name = "CloudStub proxy" }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var head = ReadHead(stream);
                    if (head == null)
                    {
                        return;
                    }
                    var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var headers = lines.Skip(1).Select(line => line.Split(new[] { ':' }, 2)).Where(pair => pair.Length == 2)
                        .ToLookup(pair => pair[0].Trim(), pair => pair[1].Trim(), StringComparer.OrdinalIgnoreCase);
                    if (headers["Proxy-Authorization"].FirstOrDefault() != expected)
                    {
                        var refusal = latin1.GetBytes("HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"CloudStub\"\r\n" +
                            "Content-Length: 0\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n");
                        stream.Write(refusal, 0, refusal.Length);
                        // What the client still sends is read, so that closing does not reset the
                        // connection before the client has read the refusal.
                        client.Client.Shutdown(SocketShutdown.Send);
                        stream.ReadTimeout = 2000;
                        stream.CopyTo(Stream.Null);
                        return;
                    }
                    var requestLine = lines[0].Split(' ');
                    Uri target;
                    // A real proxy connects to the host named in the request; here that host is
                    // dropped, and every request goes to the inner port whatever host it names.
                    var path = Uri.TryCreate(requestLine[1], UriKind.Absolute, out target) ? target.PathAndQuery : requestLine[1];
                    var inner = new StringBuilder(requestLine[0] + " " + path + " " + requestLine[2] + "\r\n");
                    foreach (var header in headers.Where(header => !new[] { "Host", "Connection", "Proxy-Connection", "Proxy-Authorization" }.Contains(header.Key, StringComparer.OrdinalIgnoreCase)))
                    {
                        foreach (var value in header)
                        {
                            inner.Append(header.Key + ": " + value + "\r\n");
                        }
                    }
                    inner.Append("Host: 127.0.0.1:" + innerPort + "\r\nConnection: close\r\n\r\n");
                    using (var backend = new TcpClient("127.0.0.1", innerPort))
                    {
                        var backendStream = backend.GetStream();
                        var bytes = latin1.GetBytes(inner.ToString());
                        backendStream.Write(bytes, 0, bytes.Length);
                        long length = long.Parse(headers["Content-Length"].FirstOrDefault() ?? "0");
                        var upload = Task.Run(() => Copy(stream, backendStream, length));
                        string reply;
                        do
                        {
                            // Each reply head goes on, a final one saying that the connection closes (Mono reads
                            // Proxy-Connection from a proxy).
                            reply = ReadHead(backendStream);
                            var replyLines = reply.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                                .Where(line => !line.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase) && !line.StartsWith("Proxy-Connection:", StringComparison.OrdinalIgnoreCase));
                            bytes = latin1.GetBytes(string.Join("\r\n", replyLines) + (reply.StartsWith("HTTP/1.1 100") ? "" : "\r\nConnection: close\r\nProxy-Connection: close") + "\r\n\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                        }
                        while (reply.StartsWith("HTTP/1.1 100"));
                        backendStream.CopyTo(stream);
                        upload.Wait(TimeSpan.FromSeconds(5));
                    }
                }
            }
            catch (Exception)
            {
                // The client or the inner server went away.
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            int b;
            while ((head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n") && (b = stream.ReadByte()) >= 0)
            {
                head.Append((char)b);
            }
            return head.Length == 0 ? null : head.ToString();
        }

        private static void Copy(Stream from, Stream to, long length)
        {
            var buffer = new byte[64 * 1024];
            int count;
            while (length > 0 && (count = from.Read(buffer, 0, (int)Math.Min(buffer.Length, length))) > 0)
            {
                to.Write(buffer, 0, count);
                length -= count;
            }
        }
    }
}
