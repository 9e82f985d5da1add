// Stand-in for YoutubeExplode 4.x (not served here): a playlist, only its videos.
using System.Collections.Generic;

namespace YoutubeExplode.Models
{
    public class Playlist
    {
        public IReadOnlyList<Video> Videos { get; set; }
    }
}
