/*
 * Mutable description of one video stream: URL, resolution as a number and as text, quality, type,
 * MIME type and duration.
 */
namespace Youtube.ChannelPlaylists
{
    public class Video
    {
        public string Url { get; set; }
        /// <summary>
        /// The numeric resolution is stored apart from ResolutionLabel, and nothing here keeps the
        /// two in step.
        /// </summary>
        public int Resolution { get; set; }
        public string ResolutionLabel { get; set; }
        public string QualityLabel { get; set; }
        public string VideoType { get; set; }
        public string ITage { get; set; }
        public string MimeType { get; set; }
        public double Duration { get; set; }

    }
}
