// Stand-in for the YoutubeExplode 4.x client (only 6.x is served, and it talks only to the real
// site): the calls the app makes, answered by the JSON routes of the server at YOUTUBE_URL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using YoutubeExplode.Models;
using YoutubeExplode.Models.MediaStreams;

namespace YoutubeExplode
{
    public class YoutubeClient
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly HttpClient _httpClient;

        public YoutubeClient()
            : this(new HttpClient())
        {
        }

        public YoutubeClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<Channel> GetChannelAsync(string channelId)
        {
            return GetJsonAsync<Channel>("/api/channels/" + Uri.EscapeDataString(channelId));
        }

        public async Task<string> GetChannelIdAsync(string userName)
        {
            var channel = await GetJsonAsync<Channel>("/api/users/" + Uri.EscapeDataString(userName)).ConfigureAwait(false);
            return channel.Id;
        }

        public async Task<Playlist> GetPlaylistAsync(string playlistId)
        {
            var data = await GetJsonAsync<PlaylistData>("/api/playlists/" + Uri.EscapeDataString(playlistId)).ConfigureAwait(false);
            // Only Videos is filled, so the id and title in the answer are dropped.
            // YoutubeExplode's Playlist also carries author, description and statistics.
            return new Playlist { Videos = data.Videos.Select(ToVideo).ToList() };
        }

        public async Task<IReadOnlyList<Video>> SearchVideosAsync(string query, int maxPages)
        {
            var videos = new List<Video>();
            for (var page = 1; page <= maxPages; page++)
            {
                var path = "/api/search?q=" + Uri.EscapeDataString(query) + "&page=" + page;
                var data = await GetJsonAsync<List<VideoData>>(path).ConfigureAwait(false);
                if (data.Count == 0)
                {
                    break;
                }
                videos.AddRange(data.Select(ToVideo));
            }
            return videos;
        }

        public async Task<MediaStreamInfoSet> GetVideoMediaStreamInfosAsync(string videoId)
        {
            var data = await GetJsonAsync<List<StreamData>>("/api/videos/" + Uri.EscapeDataString(videoId) + "/muxed").ConfigureAwait(false);
            var muxed = data.Select(s => new MuxedStreamInfo
            {
                Url = s.Url,
                Resolution = new VideoResolution(s.Height),
                VideoQualityLabel = s.QualityLabel
            });
            // Only Muxed is set, with resolutions of height alone. YoutubeExplode's set also lists
            // audio-only and video-only streams.
            return new MediaStreamInfoSet { Muxed = muxed.ToList() };
        }

        private async Task<T> GetJsonAsync<T>(string path)
        {
            var baseUrl = Environment.GetEnvironmentVariable("YOUTUBE_URL");
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = "https://www.youtube.com";
            }
            using (var response = await _httpClient.GetAsync(baseUrl.TrimEnd('/') + path).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonSerializer.Deserialize<T>(json, JsonOptions);
            }
        }

        private static Video ToVideo(VideoData data)
        {
            return new Video
            {
                Id = data.Id,
                Title = data.Title,
                Author = data.Author,
                UploadDate = data.UploadDate,
                Duration = data.Duration,
                Thumbnails = new ThumbnailSet { LowResUrl = data.Thumbnail }
            };
        }

        private class VideoData
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public string Author { get; set; }
            public DateTimeOffset UploadDate { get; set; }
            public TimeSpan Duration { get; set; }
            public string Thumbnail { get; set; }
        }

        private class PlaylistData
        {
            public List<VideoData> Videos { get; set; }
        }

        private class StreamData
        {
            public string Url { get; set; }
            public int Height { get; set; }
            public string QualityLabel { get; set; }
        }
    }
}
