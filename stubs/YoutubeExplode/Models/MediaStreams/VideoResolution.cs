// Stand-in for YoutubeExplode 4.x (not served here): a stream's resolution, compared with ==.
namespace YoutubeExplode.Models.MediaStreams
{
    public readonly record struct VideoResolution(int Height);
}
