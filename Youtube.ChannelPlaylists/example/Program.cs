// Example of the library's own calls, against the site in YOUTUBE_URL (default https://www.youtube.com).
// Usage: Example channel CHANNELID | Example video VIDEOID
using System;
using Youtube.ChannelPlaylists;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Prints each playlist as soon as GetPlaylistsOneByOne yields it; the exit code is 0
            // even when no playlist is found.
            if (args.Length == 2 && args[0] == "channel")
            {
                foreach (var playlist in Playlist.GetPlaylistsOneByOne(args[1]))
                    Console.WriteLine($"{playlist.Title} | {playlist.PlaylistId} | {playlist.CountLabel} | {playlist.ThumbnailUrl}");
                return 0;
            }
            if (args.Length == 2 && args[0] == "video")
            {
                // Blocks on the async call. GetVideoUrl returns null on any failure, and that case
                // shares exit code 1 with an empty result.
                var streams = Playlist.GetVideoUrl(args[1]).Result;
                if (streams == null || streams.Count == 0)
                {
                    Console.WriteLine("No streams found.");
                    return 1;
                }
                foreach (var video in streams)
                    Console.WriteLine($"{video.ResolutionLabel} | {video.MimeType} | {video.Duration}s | {video.Url}");
                return 0;
            }
            Console.WriteLine("Usage: Example channel CHANNELID | Example video VIDEOID");
            // Exit code 2 means the arguments did not match either form.
            return 2;
        }
    }
}
