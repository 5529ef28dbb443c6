// Stand-in for the game's licence and update servers: a tiny HTTP/1.1 server (also usable as an HTTP proxy) on 127.0.0.1 that refuses every licence key and serves update files from a data folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandInServer
{
    public class StandInServer : IDisposable
    {
        const string Refusal = "{\"Statue\":false,\"Message\":\"The stand-in licence server refuses every key.\"}";
        readonly TcpListener listener;
        readonly string updateRoot;
        volatile bool stopped;

        public int Port { get; }

        StandInServer(int port, string dataFolder)
        {
            updateRoot = Path.GetFullPath(Path.Combine(dataFolder, "update"));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public static StandInServer Start(int port, string dataFolder)
        {
            var server = new StandInServer(port, dataFolder);
            Task.Run(server.AcceptLoop);
            return server;
        }

        async Task AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { if (stopped) return; continue; }
                _ = Task.Run(() => Handle(client));
            }
        }

        void Handle(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine();
                    if (string.IsNullOrEmpty(requestLine)) return;
                    string header;
                    while (!string.IsNullOrEmpty(header = reader.ReadLine())) { }
                    string[] parts = requestLine.Split(' ');
                    string method = parts[0], target = parts.Length > 1 ? parts[1] : "/";
                    int status = Answer(target, out string type, out byte[] body);
                    Console.WriteLine("{0} {1} -> {2}", method, target, status);
                    string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                        status, status == 200 ? "OK" : "Not Found", type, body.Length);
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    if (method != "HEAD") stream.Write(body);
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        int Answer(string target, out string type, out byte[] body)
        {
            string path = target;
            int scheme = path.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                int slash = path.IndexOf('/', scheme + 3);
                path = slash < 0 ? "/" : path.Substring(slash);
            }
            int query = path.IndexOfAny(new[] { '?', '#' });
            if (query >= 0) path = path.Substring(0, query);

            if (path == "/checklic_device.do" || path == "/activation_device.do")
            {
                type = "application/json";
                body = Encoding.UTF8.GetBytes(Refusal);
                return 200;
            }
            if (path.StartsWith("/update/", StringComparison.Ordinal))
            {
                string file = UpdateFile(path.Substring("/update/".Length));
                if (file != null && File.Exists(file))
                {
                    type = "application/octet-stream";
                    body = File.ReadAllBytes(file);
                    return 200;
                }
            }
            type = "text/plain";
            body = Encoding.ASCII.GetBytes("Not Found\n");
            return 404;
        }

        string UpdateFile(string relative)
        {
            string[] segments = relative.Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = Uri.UnescapeDataString(segments[i]);
                if (segments[i] == ".." || segments[i].IndexOfAny(new[] { '/', '\\', '\0' }) >= 0) return null;
            }
            string full = Path.GetFullPath(Path.Combine(updateRoot, Path.Combine(segments)));
            return full.StartsWith(updateRoot + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
        }
    }
}
