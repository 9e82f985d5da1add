/*
 * Calls the playlist and channel search functions directly, without the app screen, against a
 * local server started from a JSON catalogue. The catalogue fixes the channels, playlists, formats
 * and videos. Each test checks what the functions build from it: heights from format codes,
 * playlist lists with progress reports, video streams, and channel search results. The using
 * declaration disposes each server when its test ends.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Youtube.ChannelPlaylists;

namespace LorviDor.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Each row pairs a format code with the height VideoFormat returns, and a code it does not
        /// map, such as 99, gives -1.
        /// </summary>
        [Theory]
        [InlineData(36, 240)]
        [InlineData(6, 270)]
        [InlineData(160, 144)]
        [InlineData(18, 360)]
        [InlineData(22, 720)]
        [InlineData(135, 480)]
        [InlineData(37, 1080)]
        [InlineData(38, 3072)]
        [InlineData(85, 520)]
        [InlineData(313, 2160)]
        [InlineData(271, 1440)]
        [InlineData(99, -1)]
        public void VideoFormat_MapsFormatCodeToResolution(int formatCode, int resolution)
        {
            Assert.Equal(resolution, Playlist.VideoFormat(formatCode));
        }

        [Fact]
        public async Task GetPlaylistsAsync_ReadsEachPlaylistAndReportsProgress()
        {
            using var server = TestYouTube.Start("""
                {"channels": [{"id": "UCtest", "title": "Test TV", "playlists": [
                    {"id": "PLone", "title": "First Drama", "thumbnail": "http://img.test/one/hqdefault.jpg", "videos": ["v1", "v2"]},
                    {"id": "PLtwo", "title": "Second Drama", "thumbnail": "http://img.test/two.jpg", "videos": ["v3"]}]},
                    {"id": "UCempty", "title": "Empty TV"}]}
                """);
            var counts = new List<int>();
            // ElementsProcessed is a static callback, so it is set only around this call and
            // cleared afterwards, which keeps later tests from adding to this list.
            Playlist.ElementsProcessed = counts.Add;

            var playlists = await Playlist.GetPlaylistsAsync("UCtest");

            Playlist.ElementsProcessed = null;
            // Count labels follow each playlist's video list: two videos read "2 videos" and one
            // reads "1 video". Thumbnail URLs come back exactly as given.
            Assert.Equal(
                new[] { "First Drama|PLone|http://img.test/one/hqdefault.jpg|2 videos", "Second Drama|PLtwo|http://img.test/two.jpg|1 video" },
                playlists.Select(p => $"{p.Title}|{p.PlaylistId}|{p.ThumbnailUrl}|{p.CountLabel}"));
            // The callback receives a running count, 1 and then 2, once per playlist read.
            Assert.Equal(new[] { 1, 2 }, counts);
            // A channel with no playlists key gives an empty result, not null.
            Assert.Empty(await Playlist.GetPlaylistsAsync("UCempty"));
        }

        [Fact]
        public async Task GetVideoUrl_GivesEachStreamOrNullForAReason()
        {
            using var server = TestYouTube.Start("""
                {"formats": {"18": {"height": 360, "mime": "video/mp4", "codecs": "avc1.42001E, mp4a.40.2", "quality": "medium"},
                             "36": {"height": 240, "mime": "video/3gpp", "quality": "small"}},
                 "videos": [{"id": "vid1", "title": "Episode 1", "author": "Test TV", "uploadDate": "2020-01-01T20:00:00+05:00",
                             "duration": "00:01:30", "thumbnail": "http://img.test/vid1.jpg", "streams": [18, 36]}]}
                """);

            var streams = await Playlist.GetVideoUrl("vid1");

            // Streams come in the video's listed order. Each height becomes a "p" label, and the
            // duration 00:01:30 becomes 90 seconds.
            Assert.Equal(new[] { "360p|video/mp4|90", "240p|video/3gpp|90" }, streams.Select(v => $"{v.ResolutionLabel}|{v.MimeType}|{v.Duration}"));
            // VideoType joins the mime type with the codecs string in quotes.
            Assert.Equal("video/mp4; codecs=\"avc1.42001E, mp4a.40.2\"", streams[0].VideoType);
            // Every stream URL points at the server's videoplayback path and carries the video id
            // and that stream's format code.
            Assert.All(streams, v => Assert.StartsWith(server.Url + "/videoplayback?id=vid1&itag=" + v.ITage, v.Url));
            // An id that is not in the catalogue gives null, not an empty list.
            Assert.Null(await Playlist.GetVideoUrl("unknown"));
            var culture = CultureInfo.CurrentCulture;
            // Under German culture the duration must still come out as 90, so the parse may not
            // depend on the current culture. The finally block restores the culture for later
            // tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(90, (await Playlist.GetVideoUrl("vid1"))[0].Duration);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task SearchChannels_GivesChannelAndUserResults()
        {
            using var server = TestYouTube.Start("""
                {"channels": [
                    {"id": "UCone", "title": "One TV", "logoUrl": "http://img.test/one.jpg", "description": "Pakistani dramas",
                     "playlists": [{"id": "PL1", "title": "P", "thumbnail": "http://img.test/p.jpg", "videos": ["a", "b"]}]},
                    {"id": "UCtwo", "title": "Two TV", "userName": "twotv", "logoUrl": "http://img.test/two.jpg", "description": "Pakistani dramas"},
                    {"id": "UCthree", "title": "Three TV", "logoUrl": "http://img.test/three.jpg", "description": "Pakistani news"}]}
                """);

            // The query matches the two channels whose descriptions mention dramas and leaves out
            // the one about news. The second channel is reported by its userName with
            // IsChannelUserName true, and a channel without playlists shows 0 videos.
            var channels = await LorviDor.TV.HelperMethods.SearchChannels("dramas");

            Assert.Equal(
                new[] { "UCone|False|One TV|http://img.test/one.jpg|2 videos", "twotv|True|Two TV|http://img.test/two.jpg|0 videos" },
                channels.Select(c => $"{c.Id}|{c.IsChannelUserName}|{c.Title}|{c.LogoUrl}|{c.VideosCount}"));
        }
    }
}
