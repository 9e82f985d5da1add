/*
 * Mutable data holder for a channel's title, banner and logo URLs, and a count label, all strings.
 */
namespace Youtube.ChannelPlaylists
{
    public class ChannelInfo
    {
        public string Title { get; set; }
        public string BannerUrl { get; set; }
        public string LogoUrl { get; set; }
        public string SubscribCountLabel { get; set; }
    }
}
