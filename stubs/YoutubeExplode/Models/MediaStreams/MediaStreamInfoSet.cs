// Stand-in for YoutubeExplode 4.x (not served here): a video's streams, only the muxed ones.
using System.Collections.Generic;

namespace YoutubeExplode.Models.MediaStreams
{
    public class MediaStreamInfoSet
    {
        public IReadOnlyList<MuxedStreamInfo> Muxed { get; set; }
    }
}
