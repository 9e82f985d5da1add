/*
 * Mutable data holder for one playlist's title, id, thumbnail URL and count label, all unchecked
 * strings.
 */
namespace Youtube.ChannelPlaylists
{
    public class PlaylistInfo
    {
        public string Title { get; set; }
        public string PlaylistId { get; set; }
        public string ThumbnailUrl { get; set; }
        public string CountLabel { get; set; }
    }
}
