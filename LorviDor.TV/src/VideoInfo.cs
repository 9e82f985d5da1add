/*
 * Holds one video's display fields and a RemoveCommand for binding; every property has a public
 * setter except Url, which only this assembly can set.
 */
using System.Windows.Input;

namespace LorviDor.TV
{
    public class VideoInfo
    {
		public string Title { get; set; }
		public string Detail { get; set; }
		public string Thumbnail { get; set; }
		public string LearningType { get; set; }
		public string VideoId { get; set; }
		public string Duration { get; set; }
        public object Url { get; internal set; }
        public string Details { get; set; }
        public string ChannelTitle { get; set; }
        public ICommand RemoveCommand { get; set; }
        public VideoInfo()
		{
		}
	}
}
