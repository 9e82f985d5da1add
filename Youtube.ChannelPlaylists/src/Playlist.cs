/*
 * Scrapes a YouTube-style site, whose base address comes from the YOUTUBE_URL environment
 * variable, for a channel's playlists and a video's stream addresses. The playlist methods
 * download the channel's playlists page and find the grid by id, falling back to the first shelf
 * slider. From each thumbnail link they read a playlist id, a thumbnail, a title and a video count
 * label. GetPlaylistsAsync builds a whole list and reports through the static ElementsProcessed
 * and RequestCompleted hooks, while GetPlaylistsOneByOne yields items lazily. GetVideoUrl reads
 * get_video_info, splits its stream map and turns each itag into a height through VideoFormat.
 */
using LtGt;
using LtGt.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Youtube.ChannelPlaylists
{
    public class Playlist
    {
        /// <summary>
        /// Static, so a single handler serves all callers; it receives the running count of
        /// playlists parsed so far.
        /// </summary>
        public static Action<int> ElementsProcessed;

        /// <summary>
        /// Raised from WebClient's DownloadStringCompleted, which only GetPlaylistsAsync subscribes
        /// to.
        /// </summary>
        public static event EventHandler RequestCompleted;

        /// <summary>
        /// Read on every access, so changing the variable affects the next request; when it is
        /// unset, the public site is used.
        /// </summary>
        public static string YoutubeUrl => Environment.GetEnvironmentVariable("YOUTUBE_URL") ?? "https://www.youtube.com";

        public static async Task<List<PlaylistInfo>> GetPlaylistsAsync(string channelId)
        {
            using WebClient client = new WebClient();
            // Turns off caching so each call fetches the current page.
            client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
            // Subscribed on a fresh client for each call, so the handler fires once per download.
            client.DownloadStringCompleted += Client_DownloadStringCompleted;
            var data = await client.DownloadStringTaskAsync($"{YoutubeUrl}/channel/{channelId}/playlists?hl=en");
            var htmlDoc = HtmlParser.Default.ParseDocument(data);
            var list = new List<PlaylistInfo>();
            var chUl = htmlDoc.GetElementById("channels-browse-content-grid");
            // Pages without the browse grid fall back to the first shelf slider list; if neither
            // exists, elements is empty and an empty list is returned.
            chUl = chUl ?? htmlDoc.GetElementsByClassName("yt-uix-shelfslider-list").FirstOrDefault();
            // Two space-separated class names match only elements that carry both classes.
            var elements = chUl?.GetElementsByClassName("channels-content-item yt-shelf-grid-item") ?? Enumerable.Empty<HtmlElement>();
            foreach (var item in elements)
            {
                var items = item.GetElementsByClassName("yt-pl-thumb-link");
                foreach (var subItem in items)
                {
                    var img = subItem.GetElementsByTagName("img").FirstOrDefault();
                    // Takes the text after "list=" in the link: "/playlist?list=PLabc" splits into
                    // "/playlist?" and "PLabc", which gives "PLabc". Anything after it, such as
                    // later query parameters, stays in the id. A link with no "list=", or one that
                    // starts with it, yields a single part, so [1] throws.
                    var playlistId = subItem.GetHref().Split(new string[] { "list=" }, StringSplitOptions.RemoveEmptyEntries)[1];
                    var thumbnail = img.GetAttribute("src").Value;
                    // A source naming hqdefault.jpg is kept without its query string, so
                    // ".../hqdefault.jpg?sqp=x" becomes ".../hqdefault.jpg"; any other source is
                    // replaced by the data-thumb attribute when present and kept as src when not.
                    if (thumbnail.Contains("hqdefault.jpg"))
                        thumbnail = thumbnail.Contains("?") ? thumbnail.Substring(0, thumbnail.IndexOf("?")) : thumbnail;
                    else
                    {
                        var thm = img.GetAttribute("data-thumb");
                        if (thm == null)
                            thumbnail = img.GetAttribute("src").Value;
                        else
                            thumbnail = thm.Value;
                    }
                    var query = "h3[class*=yt-lockup-title]";
                    // The title is looked up in the whole grid item, not in the link, so every
                    // link in one item gets the same title; no match leaves it empty.
                    var titleItem = item.GetElementsBySelector(query).FirstOrDefault();
                    string title = "";
                    if (titleItem != null)
                        title = titleItem.GetInnerText();
                    var countLabel = subItem.GetElementsByClassName("formatted-video-count-label").FirstOrDefault();
                    // Stays as is when the link has no count label.
                    var videosCount = "Single Video";
                    if (countLabel != null)
                    {
                        videosCount = countLabel.GetInnerText();
                        // Keeps only the digits and relabels them. For example, "1,234 videos"
                        // becomes "1234 videos" and "1 video" stays "1 video". A label with no
                        // digits becomes " video", because TryParse fails on the empty string, and
                        // digits beyond the int range also fail and get the singular suffix.
                        videosCount = string.Join("", videosCount.Where(char.IsDigit));
                        if (int.TryParse(videosCount, out int count) && count > 1)
                            videosCount += " videos";
                        else
                            videosCount += " video";
                    }
                    list.Add(new PlaylistInfo() { Title = title, ThumbnailUrl = thumbnail, PlaylistId = playlistId, CountLabel = videosCount });
                    // Fires after each playlist is added, with the list's new size.
                    ElementsProcessed?.Invoke(list.Count);
                }
            }
            return list;
        }

        private static void Client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            RequestCompleted?.Invoke(sender, new RequestCompletedEventArgs(e.Cancelled, e.Error));
        }

        /// <summary>
        /// Parses the same way as GetPlaylistsAsync but as an iterator: nothing is downloaded until
        /// enumeration starts, the download then blocks on .Result, and each playlist is yielded as
        /// soon as it is parsed. The client lives until enumeration ends or the enumerator is
        /// disposed; no cache policy is set and neither static hook is raised.
        /// </summary>
        public static IEnumerable<PlaylistInfo> GetPlaylistsOneByOne(string channelId)
        {
            using WebClient client = new WebClient();
            var data = client.DownloadStringTaskAsync($"{YoutubeUrl}/channel/{channelId}/playlists?hl=en").Result;
            var htmlDoc = HtmlParser.Default.ParseDocument(data);
            var list = new List<PlaylistInfo>();
            var chUl = htmlDoc.GetElementById("channels-browse-content-grid");
            chUl = chUl ?? htmlDoc.GetElementsByClassName("yt-uix-shelfslider-list").FirstOrDefault();
            var elements = chUl?.GetElementsByClassName("channels-content-item yt-shelf-grid-item") ?? Enumerable.Empty<HtmlElement>();
            foreach (var item in elements)
            {
                var items = item.GetElementsByClassName("yt-pl-thumb-link");
                PlaylistInfo info = new PlaylistInfo();
                foreach (var subItem in items)
                {
                    var img = subItem.GetElementsByTagName("img").FirstOrDefault();
                    var playlistId = subItem.GetHref().Split(new string[] { "list=" }, StringSplitOptions.RemoveEmptyEntries)[1];
                    var thumbnail = img.GetAttribute("src").Value;
                    if (thumbnail.Contains("hqdefault.jpg"))
                        thumbnail = thumbnail.Contains("?") ? thumbnail.Substring(0, thumbnail.IndexOf("?")) : thumbnail;
                    else
                    {
                        var thm = img.GetAttribute("data-thumb");
                        if (thm == null)
                            thumbnail = img.GetAttribute("src").Value;
                        else
                            thumbnail = thm.Value;
                    }
                    var query = "h3[class*=yt-lockup-title]";
                    var titleItem = item.GetElementsBySelector(query).FirstOrDefault();
                    string title = "";
                    if (titleItem != null)
                        title = titleItem.GetInnerText();
                    var countLabel = subItem.GetElementsByClassName("formatted-video-count-label").FirstOrDefault();
                    var videosCount = "Single Video";
                    if (countLabel != null)
                    {
                        videosCount = countLabel.GetInnerText();
                        videosCount = string.Join("", videosCount.Where(char.IsDigit));
                        if (int.TryParse(videosCount, out int count) && count > 1)
                            videosCount += " videos";
                        else
                            videosCount += " video";
                    }
                    info = new PlaylistInfo() { Title = title, ThumbnailUrl = thumbnail, PlaylistId = playlistId, CountLabel = videosCount };
                    list.Add(info);
                    yield return info;
                }
            }
        }

        public static async void GetChannelInfo(string channelId)
        {
            using WebClient client = new WebClient();
            var data = await client.DownloadStringTaskAsync($"https://www.youtube.com/channel/{channelId}/playlists?hl=en");
            var htmlDoc = HtmlParser.Default.ParseDocument(data);
            var list = new List<PlaylistInfo>();
            var chUl = htmlDoc.GetElementById("channels-browse-content-grid");
            chUl = chUl ?? htmlDoc.GetElementsByClassName("yt-uix-shelfslider-list").FirstOrDefault();
            var elements = chUl?.GetElementsByClassName("channels-content-item yt-shelf-grid-item") ?? Enumerable.Empty<HtmlElement>();
        }



#pragma warning disable
        /// <summary>
        /// Returns one Video per entry of url_encoded_fmt_stream_map. Any exception, including a
        /// reason reported by the site, a missing map or an itag or duration that cannot be parsed,
        /// makes it return null instead of throwing.
        /// </summary>
        public static async Task<List<Video>> GetVideoUrl(string videoId)
        {
            var list = new List<Video>();
            try
            {
                string videoInfoUrl = $"{YoutubeUrl}/get_video_info?video_id={videoId}&el=detailpage&hl=en";
                // The request runs synchronously and the method contains no await, so all the work
                // is done before the task is returned.
                var request = (HttpWebRequest)WebRequest.Create(videoInfoUrl);
                using var response = (HttpWebResponse)request.GetResponse();
                var responseStream = response.GetResponseStream();
                using var reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));

                // The body is a query string; it is HTML-decoded here, and ParseQueryString then
                // URL-decodes each value.
                var videoInfo = HttpUtility.HtmlDecode(reader.ReadToEnd());
                var videoParams = HttpUtility.ParseQueryString(videoInfo);

                // A reason parameter means the site refused the request; throwing jumps to the
                // catch, so the caller gets null and the reason text is lost.
                if (videoParams["reason"] != null)
                {
                    throw new Exception(videoParams["reason"]);
                }
                // Entries are separated by commas, and each one is itself a query string holding
                // url, itag, type and quality.
                var videoURLs = videoParams["url_encoded_fmt_stream_map"].Split(',');

                foreach (var vURL in videoURLs)
                {
                    var sURL = HttpUtility.HtmlDecode(vURL);
                    var urlParams = HttpUtility.ParseQueryString(sURL);
                    sURL = HttpUtility.HtmlDecode(urlParams["url"]);
                    string itag = urlParams["itag"];
                    var videoFormat = HttpUtility.HtmlDecode(urlParams["type"]);
                    var quality = HttpUtility.HtmlDecode(urlParams["quality"]);
                    // The stream url's own query string supplies mime and dur.
                    urlParams = HttpUtility.ParseQueryString(sURL);
                    string mime = HttpUtility.HtmlDecode(urlParams["mime"]);
                    string duration = HttpUtility.HtmlDecode(urlParams["dur"]);
                    // A missing or blank duration becomes "0.0", so Duration is 0; the invariant
                    // culture makes "212.5" parse the same in every locale.
                    duration = !string.IsNullOrWhiteSpace(duration) ? duration : "0.0";
                    // An itag missing from the table gives -1 and so ResolutionLabel "-1p"; an
                    // itag that is not a number makes int.Parse throw, and the whole call returns
                    // null.
                    var resolution = VideoFormat(int.Parse(itag));

                    var vd = new Video()
                    {
                        Url = sURL,
                        Resolution = resolution,
                        VideoType = videoFormat,
                        ResolutionLabel = resolution + "p",
                        ITage = itag,
                        MimeType = mime,
                        QualityLabel = quality,
                        Duration = double.Parse(duration, CultureInfo.InvariantCulture)
                    };
                    list.Add(vd);
                }
                return list;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Maps a format code to a height in pixels, grouped under the comments below, and any code
        /// not listed returns -1; for example, 22 gives 720 and 999 gives -1.
        /// </summary>
        public static int VideoFormat(int FormatCode)
        {
            switch (FormatCode)
            {
                //240 formats  
                case 5:
                case 36:
                case 83:
                case 133:
                case 242:
                    return 240;
                //270 formats  
                case 6:
                    return 270;
                //144 formats  
                case 17:
                case 160:
                case 278:
                    return 144;
                //360 formats  
                case 18:
                case 34:
                case 43:
                case 82:
                case 100:
                case 101:
                case 134:
                case 243:
                    return 360;
                //720 formats  
                case 22:
                case 45:
                case 84:
                case 102:
                case 136:
                case 247:
                    return 720;
                //480 formats  
                case 35:
                case 44:
                case 135:
                case 244:
                    return 480;
                //1080 formats  
                case 37:
                case 46:
                case 137:
                case 248:
                    return 1080;
                //3072 formats  
                case 38:
                    return 3072;
                //520 formats  
                case 85:
                    return 520;
                //4K formats  
                case 138:
                case 272:
                case 313:
                    return 2160;
                //1440 formats  
                case 264:
                case 271:
                    return 1440;
            }
            return -1;
        }



#pragma warning restore
    }
}
