// Stand-in for YoutubeExplode 4.x (not served here): one muxed (audio and video) stream.
namespace YoutubeExplode.Models.MediaStreams
{
    public class MuxedStreamInfo
    {
        public string Url { get; set; }

        public VideoResolution Resolution { get; set; }

        public string VideoQualityLabel { get; set; }
    }
}
