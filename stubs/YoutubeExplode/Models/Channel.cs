// Stand-in for YoutubeExplode 4.x (not served here): the channel model the app reads and
// stores as JSON with Newtonsoft.Json.
namespace YoutubeExplode.Models
{
    public class Channel
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string LogoUrl { get; set; }
    }
}
