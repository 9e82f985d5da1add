// The start: the phone stand-in on the console, with the YouTube stand-in serving on 127.0.0.1
// (started and stopped here unless YOUTUBE_URL already names a server).
using System;
using System.IO;
using YouTube.StandIn;

namespace LorviDor.Phone
{
    static class Program
    {
        static void Main()
        {
            YouTubeServer server = null;
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("YOUTUBE_URL")))
            {
                server = YouTubeServer.Start(Catalogue.Load(Path.Combine(AppContext.BaseDirectory, "catalogue.json")));
                Environment.SetEnvironmentVariable("YOUTUBE_URL", server.Url);
            }
            Console.WriteLine("YouTube stand-in: " + Environment.GetEnvironmentVariable("YOUTUBE_URL"));
            using (var phone = new Phone())
            {
                Console.Write(phone.Start());
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    if (Console.IsInputRedirected)
                        Console.WriteLine("> " + line);
                    Console.Write(phone.Do(line));
                }
            }
            server?.Dispose();
        }
    }
}
