// Stand-in for YoutubeExplode 4.x (not served here): a video's thumbnails, only the low-res one.
namespace YoutubeExplode.Models
{
    public class ThumbnailSet
    {
        public string LowResUrl { get; set; }
    }
}
