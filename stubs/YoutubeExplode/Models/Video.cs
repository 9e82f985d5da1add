// Stand-in for YoutubeExplode 4.x (not served here): the video model of playlists and searches.
using System;

namespace YoutubeExplode.Models
{
    public class Video
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public DateTimeOffset UploadDate { get; set; }

        public TimeSpan Duration { get; set; }

        public ThumbnailSet Thumbnails { get; set; }
    }
}
