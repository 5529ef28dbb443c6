using System;
using System.IO;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8080;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            data = Path.GetFullPath(data ?? DefaultData());
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            using (StandInServer server = StandInServer.Start(port, data))
            {
                Console.WriteLine("Stand-in server listening on 127.0.0.1:{0}, data {1}", server.Port, data);
                done.WaitOne();
            }
        }

        static string DefaultData()
        {
            string local = Path.Combine("stubs", "Server", "data");
            if (Directory.Exists(local)) return local;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "stubs", "Server", "data");
                if (Directory.Exists(candidate)) return candidate;
            }
            return "data";
        }
    }
}
