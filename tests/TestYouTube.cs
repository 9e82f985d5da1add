using System;
using YouTube.StandIn;

namespace LorviDor.Tests
{
    // Starts the YouTube stand-in on a free loopback port with the given catalogue and points
    // YOUTUBE_URL at it. The caller disposes the server.
    static class TestYouTube
    {
        public static YouTubeServer Start(string catalogueJson)
        {
            var server = YouTubeServer.Start(Catalogue.Parse(catalogueJson));
            Environment.SetEnvironmentVariable("YOUTUBE_URL", server.Url);
            return server;
        }
    }
}
