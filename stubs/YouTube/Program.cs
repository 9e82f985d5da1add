// Stand-in for YouTube itself: runs the YouTube stand-in server on 127.0.0.1 until Ctrl+C.
// Usage: YouTube.StandIn [--port N] [--catalogue PATH]
using System;
using System.IO;
using System.Threading;

namespace YouTube.StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = 5005;
            var cataloguePath = Path.Combine(AppContext.BaseDirectory, "catalogue.json");
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--catalogue")
                    cataloguePath = args[i + 1];
            }
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using (var server = YouTubeServer.Start(Catalogue.Load(cataloguePath), port))
            {
                Console.WriteLine(server.Url);
                stop.WaitOne();
            }
        }
    }
}
