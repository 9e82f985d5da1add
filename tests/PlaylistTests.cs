/*
 * Checks how a channel's playlists and a playlist's videos reach the screen: from the site, from
 * the preferences cache under the channel id, and from the favourites list. It also covers the
 * paths where loading fails. The DramaNagar key holds the cached playlists as a VideoInfo JSON
 * array, and the _ExpiryDate key holds the day the cache stops being used. PlaylistsPageRequests
 * lets each test tell a fetch from a cache read. Stored decodes a preference with "null" as its
 * default, so a missing key gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LorviDor.TV;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace LorviDor.Tests
{
    public class PlaylistTests : AppTest
    {
        const string Expiry = DramaNagar + "_ExpiryDate";

        static List<VideoInfo> Stored(string key) => JsonConvert.DeserializeObject<List<VideoInfo>>(Preferences.Get(key, "null"));

        /// <summary>
        /// Counts request paths under the channel's playlists page; a cache read leaves this count
        /// unchanged.
        /// </summary>
        int PlaylistsPageRequests => YouTube.Requests.Count(r => r.StartsWith($"/channel/{DramaNagar}/playlists"));

        // The channel's playlists, from the site and then from the preferences.
        [Fact]
        public void ChannelShowsPlaylistsFromSite_ThenFromCacheWithExpiryThreeDaysOn()
        {
            Saved(DramaNagar);
            Start();
            Do(NumberOf("Drama Nagar"));
            Assert.Contains("== LandscapePlaylistPage", Screen);
            Assert.Contains("image http://img.test/PLbarsaat.jpg\n  Barsaat\n  Videos : 38 videos\n", Screen);
            Assert.Contains("image http://img.test/PLkhamoshi.jpg\n  Khamoshi\n  Videos : 3 videos\n", Screen);
            Assert.Equal(1, PlaylistsPageRequests);
            // A fresh fetch writes no expiry. The second visit, read from the cache, is what sets
            // the expiry.
            Assert.Null(Preferences.Get(Expiry, null));
            // Keeps everything from the page header on, so the cached visit can be shown to render
            // the same rows.
            var page = Screen.Substring(Screen.IndexOf("=="));

            Do("back");
            Do(NumberOf("Drama Nagar"));
            Assert.EndsWith(page, Screen);
            Assert.Equal(1, PlaylistsPageRequests);
            // The expiry is today plus three days in the current culture's short date format; a
            // visit on day D stores D+3.
            Assert.Equal(DateTime.Today.AddDays(3).ToShortDateString(), Preferences.Get(Expiry, null));
        }

        // LandscapePlaylistPage.LoadVideos: an expiry still ahead keeps the cache as it is; an expiry
        // reached today fetches again, rewrites the cache and drops the expiry.
        [Fact]
        public void CacheIsReadUntilItsExpiryDay_ThenFetchedAgain()
        {
            Saved(DramaNagar);
            var stale = new[] { new VideoInfo { Title = "Old Serial", Detail = "9 videos", Thumbnail = "http://img.test/old.jpg", VideoId = "PLold" } };
            Preferences.Set(DramaNagar, JsonConvert.SerializeObject(stale));
            string tomorrow = DateTime.Today.AddDays(1).ToShortDateString();
            // An expiry of tomorrow is still ahead, so the stale entry is shown, nothing is
            // fetched and the expiry stays as it was.
            Preferences.Set(Expiry, tomorrow);
            Start();
            Do(NumberOf("Drama Nagar"));
            Assert.Contains("  Old Serial\n  Videos : 9 videos\n", Screen);
            Assert.DoesNotContain("Barsaat", Screen);
            Assert.Equal(0, PlaylistsPageRequests);
            Assert.Equal(tomorrow, Preferences.Get(Expiry, null));

            // An expiry equal to today counts as reached. The page fetches again, rewrites the
            // cache with PLbarsaat and PLkhamoshi, and removes the expiry key.
            Preferences.Set(Expiry, DateTime.Today.ToShortDateString());
            Do("back");
            Do(NumberOf("Drama Nagar"));
            Assert.DoesNotContain("Old Serial", Screen);
            Assert.Contains("  Barsaat\n  Videos : 38 videos\n", Screen);
            Assert.Equal(1, PlaylistsPageRequests);
            Assert.Equal(new[] { "PLbarsaat", "PLkhamoshi" }, Stored(DramaNagar).Select(p => p.VideoId));
            Assert.Null(Preferences.Get(Expiry, null));
        }

        // Marking favourites (new, again, a second one), the Favorite Dramas tab,
        // its delete button (with the playlist's cached entry) and a tap on a favourite.
        [Fact]
        public void FavouritesAreMarkedOnce_ListedInTheTab_RemovedAndOpened()
        {
            Saved(DramaNagar);
            Start();
            Do(NumberOf("Drama Nagar"));
            // Marking the same playlist twice gives the already-marked message and adds no second
            // entry. Favourites keep the order in which they were marked and record the channel
            // title.
            Do(NumberOf("Khamoshi", "favorite_icon"));
            Assert.Contains("~ progress closed: Favorite Marked...", Screen);
            Do(NumberOf("Khamoshi", "favorite_icon"));
            Assert.Contains("~ progress closed: Already Marked as Favorite...", Screen);
            Do(NumberOf("Barsaat", "favorite_icon"));
            Assert.Contains("~ progress closed: Favorite Marked...", Screen);
            var favourites = Stored("FavPlaylists");
            Assert.Equal(new[] { "PLkhamoshi", "PLbarsaat" }, favourites.Select(f => f.VideoId));
            Assert.All(favourites, f => Assert.Equal("Drama Nagar", f.ChannelTitle));

            // A cached entry under the playlist id lets the delete step check that the favourite's
            // cache goes too.
            Preferences.Set("PLkhamoshi", "[]");
            // Back, then tab 2, opens Favorite Dramas, where each row shows the title and its
            // video count.
            Do("back", "2");
            Assert.Contains("  Khamoshi\n  3 videos\n", Screen);
            Assert.Contains("  Barsaat\n  38 videos\n", Screen);
            Do(NumberOf("Khamoshi", "delete_icon"));
            Assert.DoesNotContain("Khamoshi", Screen);
            Assert.Equal(new[] { "PLbarsaat" }, Stored("FavPlaylists").Select(f => f.VideoId));
            Assert.False(Preferences.ContainsKey("PLkhamoshi"));

            // Tapping a favourite opens its videos page directly.
            Do(NumberOf("Barsaat"));
            Assert.Contains("== LandscapeVideosPlaylistPage", Screen);
            Assert.Contains("  Barsaat 38\n", Screen);
            Assert.DoesNotContain("off the main thread", Seen);
        }

        // LandscapePlaylistPage.LoadVideos: cached playlists that can't be read are fetched again,
        // once, and cached; when that fetch fails too, the page says so and goes back.
        [Fact]
        public void UnreadableCacheIsFetchedAgainAndCached_AFailedFetchSaysSo()
        {
            Saved(DramaNagar);
            // JSON that cannot be read is treated like no cache: the page fetches, shows two
            // playlists and stores them.
            Preferences.Set(DramaNagar, "not json");
            Start();
            Do(NumberOf("Drama Nagar"));
            Assert.Equal(2, Numbers("favorite_icon").Count());
            Assert.Equal(new[] { "PLbarsaat", "PLkhamoshi" }, Stored(DramaNagar).Select(p => p.VideoId));
            Assert.Contains("~ progress closed: Loading Now", Screen);

            // Corrupts the cache again and stops the server, so the fetch fails too. The alert
            // then leaves no progress dialog, and the app returns to the Channels tab.
            Preferences.Set(DramaNagar, "not json");
            YouTube.Dispose();
            Do("back");
            Do(NumberOf("Drama Nagar"));
            Assert.Contains("ALERT Netwrok Erro!", Screen);
            Assert.DoesNotContain("progress:", Screen);
            Answer("OK");
            Assert.Contains("tabs: [1] Channels* [2] Favorite Dramas", Screen);
        }

        // The newest 36 of the 38-video playlist, newest first, and the player question.
        [Fact]
        public void PlaylistShowsNewest36VideosWithDates_TapAsksWhichPlayer()
        {
            Saved(DramaNagar);
            Start();
            Do(NumberOf("Drama Nagar"));
            Do(NumberOf("Barsaat"));
            Assert.Contains("== LandscapeVideosPlaylistPage", Screen);
            // Collects the titles in screen order. The 38-video playlist shows only 36, numbered
            // 38 down to 03, so the two oldest are left out.
            var titles = Regex.Matches(Screen, @"^  (Barsaat \d+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(Enumerable.Range(3, 36).Reverse().Select(i => "Barsaat " + i.ToString("00")), titles);
            Assert.Contains("  Barsaat 38\n  Sep-23-2020\n", Screen);
            Assert.Contains("  Barsaat 03\n  Jan-22-2020\n", Screen);

            // Tapping any video asks which of the two players to use.
            Do(NumberOf("Barsaat 10"));
            Assert.Contains("ACTION SHEET Play With?", Screen);
            Assert.Contains("answer: [1] Mobile Player - Default (Fast) [2] Youtube App Player", Screen);
        }

        // Cancel while the playlists load, an unknown playlist, and no network.
        [Fact]
        public void CancelUnknownPlaylistAndNoNetworkGoBack()
        {
            Saved(DramaNagar);
            // A favourite whose playlist id is not in the catalogue leads to the connection error
            // alert.
            Preferences.Set("FavPlaylists", JsonConvert.SerializeObject(new[] { new VideoInfo { Title = "Gone", VideoId = "PLgone", ChannelTitle = "Drama Nagar" } }));
            Start();
            // A finger faster than the network: tap the channel, then cancel before the playlists come.
            Phone.OnMain(() =>
            {
                // Takes the first Frame with a gesture recognizer as the channel row and sends its
                // tap on the main thread without reprinting, so cancel arrives while the playlists
                // still load.
                var channel = Phone.CurrentPage.Descendants().OfType<Frame>().First(f => f.GestureRecognizers.Count > 0);
                ((TapGestureRecognizer)channel.GestureRecognizers[0]).SendTapped(channel);
                return 0;
            });
            // Cancel closes the progress dialog and leaves the app on the main tabs.
            Do("cancel");
            Assert.Contains("== TabbedMainPage", Screen);
            Assert.Contains("~ progress closed: ", Screen);

            Do("2");
            Do(NumberOf("Gone"));
            Assert.Contains("ALERT Connection Error:", Screen);
            Answer("OK");
            Assert.Contains("tabs: [1] Channels [2] Favorite Dramas*", Screen);

            // With network access set to None, opening a channel raises an alert, leaves no
            // progress dialog, and keeps the channel listed on the Channels tab.
            Environment.SetEnvironmentVariable("PHONE_NETWORK_ACCESS", "None");
            Do("1");
            Do(NumberOf("Drama Nagar"));
            Assert.Contains("ALERT Internt Error!", Screen);
            Assert.DoesNotContain("progress:", Screen);
            Answer("OK");
            Assert.Contains("tabs: [1] Channels* [2] Favorite Dramas", Screen);
            Assert.Contains("  Drama Nagar\n", Screen);
        }
    }
}
