// Stand-in for YouTube itself: a small HTTP server on 127.0.0.1 that answers, from a Catalogue, the
// old-style pages the project's code scrapes and the JSON routes the YoutubeExplode stand-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace YouTube.StandIn
{
    public sealed class YouTubeServer : IDisposable
    {
        private const int SearchPageSize = 20;
        private static readonly (int, string, string) NotFound = (404, "text/plain", "Not Found");

        private readonly Catalogue _catalogue;
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _requests = new List<string>();

        private YouTubeServer(Catalogue catalogue, int port)
        {
            _catalogue = catalogue;
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        public IReadOnlyList<string> Requests
        {
            get
            {
                lock (_requests)
                {
                    return _requests.ToArray();
                }
            }
        }

        public static YouTubeServer Start(Catalogue catalogue, int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            return new YouTubeServer(catalogue, port);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                var response = context.Response;
                try
                {
                    lock (_requests)
                    {
                        _requests.Add(context.Request.RawUrl);
                    }
                    var (status, type, body) = Answer(context.Request.HttpMethod, context.Request.RawUrl);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    response.StatusCode = status;
                    response.ContentType = type + "; charset=utf-8";
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("YouTube stand-in: " + ex.Message);
                }
                finally
                {
                    response.Close();
                }
            }
        }

        private (int, string, string) Answer(string method, string rawUrl)
        {
            var split = rawUrl.IndexOf('?');
            var path = split < 0 ? rawUrl : rawUrl.Substring(0, split);
            var query = HttpUtility.ParseQueryString(split < 0 ? "" : rawUrl.Substring(split + 1));
            var parts = path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (method != "GET")
                return NotFound;
            switch (parts)
            {
                case ["channel", var id, "playlists"]:
                    return PlaylistsPage(id);
                case ["results"]:
                    return ResultsPage(query["search_query"] ?? "");
                case ["get_video_info"]:
                    return VideoInfo(query["video_id"]);
                case ["api", "channels", var id]:
                    return Json(ChannelJson(_catalogue.Channels.FirstOrDefault(c => c.Id == id)));
                case ["api", "users", var userName]:
                    return Json(ChannelJson(_catalogue.Channels.FirstOrDefault(c => c.UserName == userName)));
                case ["api", "playlists", var id]:
                    return Json(PlaylistJson(id));
                case ["api", "search"]:
                    return Json(SearchJson(query["q"] ?? "", int.TryParse(query["page"], out var page) ? page : 1));
                case ["api", "videos", var id, "muxed"]:
                    return Json(MuxedJson(id));
            }
            return NotFound;
        }

        private (int, string, string) PlaylistsPage(string channelId)
        {
            var channel = _catalogue.Channels.FirstOrDefault(c => c.Id == channelId);
            if (channel == null)
                return NotFound;
            var html = new StringBuilder();
            html.Append($"<!DOCTYPE html>\n<html><head><title>{H(channel.Title)} - YouTube</title></head><body>\n");
            if (channel.Playlists.Count == 0) // a message in place of the grid
                return (200, "text/html", html.Append("<p>This channel has no playlists.</p>\n</body></html>\n").ToString());
            html.Append("<ul id=\"channels-browse-content-grid\">\n");
            foreach (var playlist in channel.Playlists)
            {
                var count = playlist.Videos.Count;
                html.Append("<li class=\"channels-content-item yt-shelf-grid-item\"><div class=\"yt-lockup\">");
                // The /playlist?list= links, like the /user/ and /channel/ links on the results
                // page, get 404 here because Answer has no route for them. YouTube serves those
                // pages.
                html.Append($"<a class=\"yt-pl-thumb-link\" href=\"/playlist?list={H(playlist.Id)}\"><img src=\"{H(playlist.Thumbnail)}\">");
                html.Append($"<span class=\"formatted-video-count-label\"><b>{count}</b> {(count == 1 ? "video" : "videos")}</span></a>");
                html.Append($"<h3 class=\"yt-lockup-title\"><a href=\"/playlist?list={H(playlist.Id)}\">{H(playlist.Title)}</a></h3>");
                html.Append("</div></li>\n");
            }
            html.Append("</ul>\n</body></html>\n");
            return (200, "text/html", html.ToString());
        }

        private (int, string, string) ResultsPage(string searchQuery)
        {
            var words = searchQuery.Replace("\"", " ").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var html = new StringBuilder();
            html.Append($"<!DOCTYPE html>\n<html><head><title>{H(searchQuery)} - YouTube</title></head><body>\n");
            html.Append("<ol class=\"item-section\">\n");
            // Only channels are listed: those whose title and description together hold every
            // word, case-insensitively, in catalogue order. YouTube's results also list videos and
            // rank them by relevance.
            foreach (var channel in _catalogue.Channels.Where(c => HoldsAll(c.Title + " " + c.Description, words)))
            {
                var link = channel.UserName != null ? "/user/" + channel.UserName : "/channel/" + channel.Id;
                // The count is of distinct videos across the channel's playlists. YouTube shows
                // the channel's own uploads.
                var count = channel.Playlists.SelectMany(p => p.Videos).Distinct().Count();
                html.Append("<li><div class=\"yt-lockup yt-lockup-channel\">");
                html.Append($"<a href=\"{H(link)}\" class=\"yt-lockup-thumbnail\"><img src=\"{H(channel.LogoUrl)}\" width=\"136\"></a>");
                html.Append("<div class=\"yt-lockup-content\">");
                html.Append($"<h3 class=\"yt-lockup-title\"><a class=\"yt-uix-tile-link\" href=\"{H(link)}\" title=\"{H(channel.Title)}\">{H(channel.Title)}</a></h3>");
                html.Append($"<ul class=\"yt-lockup-meta-info\"><li>{count} {(count == 1 ? "video" : "videos")}</li></ul>");
                html.Append($"<div class=\"yt-lockup-description\">{H(channel.Description)}</div>");
                html.Append("</div></div></li>\n");
            }
            html.Append("</ol>\n</body></html>\n");
            return (200, "text/html", html.ToString());
        }

        // The form-encoded answer: each stream is itself form-encoded, and the comma-separated
        // stream list is encoded once more, so commas inside values never split streams.
        private (int, string, string) VideoInfo(string videoId)
        {
            var video = _catalogue.Video(videoId);
            if (video == null)
                return (200, "application/x-www-form-urlencoded", "status=fail&errorcode=150&reason=" + E("This video is unavailable."));
            var streams = video.Streams.Select(itag =>
            {
                var format = _catalogue.Format(itag);
                var type = format.Codecs == null ? format.Mime : $"{format.Mime}; codecs=\"{format.Codecs}\"";
                return $"itag={itag}&url={E(StreamUrl(video, itag))}&type={E(type)}&quality={E(format.Quality)}";
            });
            var body = $"status=ok&video_id={E(video.Id)}&title={E(video.Title)}&url_encoded_fmt_stream_map={E(string.Join(",", streams))}";
            return (200, "application/x-www-form-urlencoded", body);
        }

        private object ChannelJson(CatalogueChannel channel)
        {
            return channel == null ? null : new { channel.Id, channel.Title, channel.LogoUrl };
        }

        private object PlaylistJson(string playlistId)
        {
            var playlist = _catalogue.Channels.SelectMany(c => c.Playlists).FirstOrDefault(p => p.Id == playlistId);
            if (playlist == null)
                return null;
            var videos = playlist.Videos.Select(_catalogue.Video).Where(v => v != null).Select(VideoJson).ToList();
            return new { playlist.Id, playlist.Title, Videos = videos };
        }

        private object SearchJson(string q, int page)
        {
            // A video matches when its title and author together hold every word, split at each
            // character that is not a letter or digit. Matches come in catalogue order, 20 to a
            // page, with no ranking as on YouTube.
            var words = q.Split(q.Where(ch => !char.IsLetterOrDigit(ch)).Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries);
            return _catalogue.Videos
                .Where(v => HoldsAll(v.Title + " " + v.Author, words))
                .Skip((page - 1) * SearchPageSize)
                .Take(SearchPageSize)
                .Select(VideoJson)
                .ToList();
        }

        private object MuxedJson(string videoId)
        {
            var video = _catalogue.Video(videoId);
            if (video == null)
                return null;
            return video.Streams.Select(itag =>
            {
                var format = _catalogue.Format(itag);
                return new { Url = StreamUrl(video, itag), format.Height, QualityLabel = format.Height + "p" };
            }).ToList();
        }

        private static object VideoJson(CatalogueVideo video)
        {
            return new
            {
                video.Id,
                video.Title,
                video.Author,
                video.UploadDate,
                Duration = Duration(video).ToString(@"hh\:mm\:ss"),
                video.Thumbnail
            };
        }

        private string StreamUrl(CatalogueVideo video, int itag)
        {
            var format = _catalogue.Format(itag);
            var seconds = Duration(video).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture);
            // The /videoplayback URL names this server, but no route answers it, so fetching a
            // stream gives 404 rather than media as on YouTube.
            return $"{Url}/videoplayback?id={E(video.Id)}&itag={itag}&mime={E(format.Mime)}&dur={seconds}";
        }

        private static TimeSpan Duration(CatalogueVideo video)
        {
            return TimeSpan.Parse(video.Duration, CultureInfo.InvariantCulture);
        }

        private static bool HoldsAll(string text, string[] words)
        {
            return words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
        }

        private static (int, string, string) Json(object value)
        {
            return value == null ? NotFound : (200, "application/json", JsonSerializer.Serialize(value, Catalogue.Json));
        }

        private static string H(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        private static string E(string text)
        {
            return Uri.EscapeDataString(text ?? "");
        }
    }
}
