using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xamarin.Essentials;
using YouTube.StandIn;

namespace LorviDor.Tests
{
    /// <summary>
    /// Starts the YouTube stand-in with the data below and the app on the phone stand-in, with a
    /// preferences file of its own, and drives it with the phone's typed commands.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        public const string DramaNagar = "UCEeEQxm6qc_qaTE7qTV5aLQ", SilsilaTv = "UC4JCksJF76g_MdzPVBJoC3Q";

        static readonly string[] settings = { "PHONE_NETWORK_ACCESS", "PHONE_ORIENTATION", "PHONE_INSTALLED_APPS", "STORE_VERSION" };
        readonly string preferences = Path.GetTempFileName();
        protected readonly YouTubeServer YouTube;
        protected LorviDor.Phone.Phone Phone = new LorviDor.Phone.Phone();
        protected string Screen = "";
        /// <summary>Every screen so far, with what the stand-ins reported on it.</summary>
        protected string Seen = "";

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("PHONE_PREFERENCES", preferences);
            foreach (var name in settings)
                Environment.SetEnvironmentVariable(name, null);
            TV.Portrait.MainPage.IsDataSourceModified = false;
            YouTube = YouTubeServer.Start(Data());
            Environment.SetEnvironmentVariable("YOUTUBE_URL", YouTube.Url);
        }

        /// <summary>The channels, playlists and videos the YouTube stand-in serves in these tests.</summary>
        static Catalogue Data()
        {
            var data = new Catalogue();
            foreach (var (code, height) in new[] { ("22", 720), ("18", 360), ("36", 240), ("37", 1080) })
                data.Formats[code] = new CatalogueFormat { Height = height, Mime = "video/mp4", Quality = height + "p" };
            var day = new DateTimeOffset(2020, 1, 1, 20, 0, 0, TimeSpan.FromHours(5));
            void Channel(string id, string title, string userName, string description, params (string Id, string Title, string[] Videos)[] playlists)
            {
                data.Channels.Add(new CatalogueChannel
                {
                    Id = id, Title = title, UserName = userName, Description = description, LogoUrl = $"http://img.test/{id}.jpg",
                    Playlists = playlists.Select(p => new CataloguePlaylist { Id = p.Id, Title = p.Title, Thumbnail = $"http://img.test/{p.Id}.jpg", Videos = p.Videos.ToList() }).ToList()
                });
                foreach (var (videoId, videoTitle) in playlists.SelectMany(p => p.Videos.Select(v => (v, Title(v)))))
                {
                    day = day.AddDays(7);
                    data.Videos.Add(new CatalogueVideo
                    {
                        Id = videoId, Title = videoTitle, Author = title, UploadDate = day, Duration = "00:42:05", Thumbnail = $"http://img.test/{videoId}.jpg",
                        Streams = videoId.EndsWith("High") ? new List<int> { 22, 37 } : videoId.EndsWith("None") ? new List<int>() : new List<int> { 22, 18, 36 }
                    });
                }
            }
            Channel(DramaNagar, "Drama Nagar", null, "Pakistani drama serials",
                ("PLbarsaat", "Barsaat", Enumerable.Range(1, 38).Select(i => "barsaat" + i.ToString("00")).ToArray()),
                ("PLkhamoshi", "Khamoshi", new[] { "khamoshiMehndi", "khamoshiHigh", "khamoshiNone" }));
            Channel(SilsilaTv, "Silsila TV", null, "Pakistani dramas", ("PLdil", "Dil", new[] { "dilMehndi1", "dilMehndi2", "dilMehndi3" }));
            Channel("UCrangeen", "Rangeen Drama", "rangeen", "Pakistani serials", ("PLrang", "Rang", new[] { "rang1", "rang2", "rang3" }));
            Channel("UCsitara", "Sitara Classics", null, "Pakistani classics", ("PLsitara", "Purani", new[] { "puraniMehndi1", "puraniMehndi2", "puraniMehndi3" }));
            return data;
        }

        /// <summary>"barsaat07" is "Barsaat 07", "dilMehndi2" is "Dil Mehndi 2".</summary>
        static string Title(string videoId) => Regex.Replace(char.ToUpper(videoId[0]) + videoId.Substring(1), "(?<=.)([A-Z]|(?<![0-9])[0-9])", " $1");

        /// <summary>Saves these channels as the user's, after a first start.</summary>
        protected void Saved(params string[] channelIds)
        {
            Preferences.Set("FirstLaunch", "No");
            var channels = channelIds.Select(id => Data().Channels.First(c => c.Id == id))
                .Select(c => new YoutubeExplode.Models.Channel { Id = c.Id, Title = c.Title, LogoUrl = c.LogoUrl });
            Preferences.Set("ChannelsData", JsonConvert.SerializeObject(channels));
        }

        protected string Start()
        {
            Seen += Screen = Phone.Start();
            return Screen;
        }

        /// <summary>Types each command in turn and keeps the last screen.</summary>
        protected string Do(params string[] commands)
        {
            foreach (var command in commands)
                Seen += Screen = Phone.Do(command);
            return Screen;
        }

        /// <summary>The number of the first touchable line holding the text.</summary>
        protected string Number(string text) => Numbers(text).First();

        protected IEnumerable<string> Numbers(string text) =>
            Regex.Matches(Screen, @"^\s*\[(\d+)\] (.*)$", RegexOptions.Multiline).Where(m => m.Groups[2].Value.Contains(text)).Select(m => m.Groups[1].Value);

        /// <summary>The number of the frame or row that holds the text, or of what follows it and holds "what".</summary>
        protected string NumberOf(string text, string what = null)
        {
            var lines = Screen.Split('\n');
            int at = Array.FindIndex(lines, l => l.Contains(text));
            var numbered = new Regex(@"^\s*\[(\d+)\] (.*)$");
            for (int i = at; what == null ? i >= 0 : i < lines.Length; i += what == null ? -1 : 1)
            {
                var m = numbered.Match(lines[i]);
                if (m.Success && (what == null || m.Groups[2].Value.Contains(what)))
                    return m.Groups[1].Value;
            }
            throw new InvalidOperationException($"nothing numbered for {text}/{what} in\n{Screen}");
        }

        /// <summary>Answers the alert or action sheet showing with the button of this text.</summary>
        protected string Answer(string button) => Do(button);

        public virtual void Dispose()
        {
            Phone.Dispose();
            YouTube.Dispose();
            File.Delete(preferences);
        }
    }
}
