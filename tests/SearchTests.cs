/*
 * Covers video search, the popular channels list and the extra pages reached with "open". Searches
 * run against the shared catalogue or, in one test, against a separate server kept in own, which
 * Dispose shuts after the base clean-up. The tests check result order, filtering by author within
 * one channel or across known channels, the request query string, and where the popular list comes
 * from.
 */
using System;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xunit;
using YouTube.StandIn;

namespace LorviDor.Tests
{
    public class SearchTests : AppTest
    {
        YouTubeServer own;

        [Fact]
        public void ChannelsTabSearchListsKnownChannelsVideosNewestFirst_TapAsksPlayer()
        {
            Start();
            // Dismisses the two startup prompts, then the find icon opens search and "1 mehndi"
            // enters the query at item 1.
            Do("OK", "No");
            Do(Number("find_icon"), "1 mehndi");
            // Finds each expected title's row and checks that all are present and in ascending
            // screen position, which puts the newest video first. Purani Mehndi videos are left
            // out here; the last test shows them once their channel's title is in the saved list.
            var rows = new[] { "Dil Mehndi 3", "Dil Mehndi 2", "Dil Mehndi 1", "Khamoshi Mehndi" }.Select(t => Screen.IndexOf("  " + t + "\n")).ToArray();
            Assert.True(rows.All(at => at > 0) && rows.SequenceEqual(rows.OrderBy(at => at)), Screen);
            Assert.Contains("Dil Mehndi 3\n  Duration: [ 00:42:05 ] -> Date: [Nov-04-2020 08:00 PM]", Screen);
            Assert.DoesNotContain("Purani", Screen);
            Do(NumberOf("Dil Mehndi 3"));
            Assert.Contains("ACTION SHEET Play With?\nanswer: [1] Mobile Player - Default (Fast) [2] Youtube App Player", Screen);
        }

        [Fact]
        public void PopularChannelsListOpensPlaylists_RefreshReloads_PlaylistAndChannelSearch()
        {
            Saved();
            // A cached entry under DramaNagar lets the refresh step check that pull to refresh
            // clears it.
            Preferences.Set(DramaNagar, "[]");
            Start();
            // "open" shows the popular channels page by its class name, and that page lists 16
            // rows.
            Do("open ChannelsListMainPage");
            Assert.Equal(16, Numbers("row").Count());
            Assert.Contains("Silsila TV\n", Screen);
            Do(NumberOf("Drama Nagar"));
            Assert.Contains("== ChannelPlaylistsMainPage", Screen);
            Assert.Contains("Barsaat\n  38 videos\n", Screen);
            Assert.Contains("Khamoshi\n  3 videos\n", Screen);
            // Pull to refresh fetches the playlists page a second time and still shows each
            // playlist once.
            Do(Number("pull to refresh"));
            Assert.Equal(2, YouTube.Requests.Count(r => r.StartsWith($"/channel/{DramaNagar}/playlists")));
            Assert.Single(Numbers("row"), n => Screen.Contains("[" + n + "] row\n  Barsaat"));
            Assert.False(Preferences.ContainsKey(DramaNagar));
            Do(NumberOf("Khamoshi"));
            Assert.Contains("== LandscapeVideosPlaylistPage", Screen);
            Assert.Contains("Khamoshi Mehndi", Screen);
            Do("back");
            Do(Number("find_icon"));
            Assert.Contains("Search In: Drama Nagar", Screen);
            Do("1 mehndi");
            // In channel mode the query sent is the quoted channel title, a colon and the typed
            // text, URL-encoded, for page 1.
            Assert.Contains(YouTube.Requests, r => r == "/api/search?q=%22Drama%20Nagar%22%3A%20mehndi&page=1");
            Assert.Contains("Khamoshi Mehndi\n  Duration:", Screen);
            Assert.DoesNotContain("off the main thread", Seen);
        }

        [Fact]
        public void Page1AsksItsBannerForAnAdFiveSecondsLater_LandscapeHomePageOpens()
        {
            Saved();
            Start();
            Do("open Page1");
            Assert.Contains("== Page1", Screen);
            Assert.DoesNotContain("~ Facebook banner: asked for an ad", Screen);
            // The banner asks for an ad only after a delay, so the test waits five seconds and
            // reprints before looking for it.
            Thread.Sleep(5000);
            Assert.Contains("~ Facebook banner: asked for an ad", Do(""));
            Do("back", "open LandscapeHomePage");
            Assert.Contains("== LandscapeHomePage", Screen);
        }

        /// <summary>Search results, by author, for a channel search (query prefixed with "Drama Nagar") and for all channels.</summary>
        [Fact]
        public void AuthorFilter_ChannelModeKeepsThatChannel_AllChannelsKeepsKnownTitles_ResultAlertWhenNoneKept()
        {
            // One known channel and three videos by different authors. Two of the titles name that
            // channel, but other authors made them.
            own = YouTubeServer.Start(Catalogue.Parse(@"{""channels"":[{""id"":""" + DramaNagar + @""",""title"":""Drama Nagar""}],""videos"":[
                {""id"":""dn"",""title"":""Mehndi Night"",""author"":""Drama Nagar"",""duration"":""00:40:00""},
                {""id"":""sil"",""title"":""Drama Nagar Mehndi Review"",""author"":""Silsila TV"",""duration"":""00:10:00""},
                {""id"":""sit"",""title"":""Drama Nagar Mehndi Clip"",""author"":""Sitara Classics"",""duration"":""00:05:00""}]}"));
            Environment.SetEnvironmentVariable("YOUTUBE_URL", own.Url);
            Saved();
            Start();
            Do("open ChannelsListMainPage");
            Do(NumberOf("Drama Nagar"));
            // A search inside DramaNagar keeps only videos whose author is that channel, so the
            // review is dropped even though its title names the channel.
            Do(Number("find_icon"), "1 mehndi");
            Assert.Contains("Mehndi Night", Screen);
            Assert.DoesNotContain("Review", Screen);
            // When the server finds results but the filter keeps none, an alert reports the count
            // and the typed query.
            Do("1 clip");
            Assert.Contains("ALERT Result: We found 1 results, but no pakistand Dramas found by the name of clip", Screen);
            // All Channels mode keeps videos whose author is a known channel title. The review by
            // Silsila TV stays, and the clip by an unknown author goes.
            Do("OK", "2 All Channels", "1 mehndi");
            Assert.Contains("Mehndi Night", Screen);
            Assert.Contains("Drama Nagar Mehndi Review", Screen);
            Assert.DoesNotContain("Clip", Screen);
            Do("1 clip");
            Assert.Contains("ALERT Result: We found 1 results", Screen);
            Do("OK", "2 Drama Nagar", "1 mehndi");
            Assert.Contains("Mehndi Night", Screen);
            Assert.DoesNotContain("Review", Screen);
        }

        [Fact]
        public void PopularChannelsFirstTimeFromChannelsJsonAndSaved_NextTimeFromSavedList_SearchUsesItsTitles()
        {
            Saved();
            Start();
            Do("open ChannelsListMainPage");
            // The first visit saves the list read from the channels JSON under the Channels
            // preference.
            var saved = Preferences.Get("Channels", null);
            Assert.Contains("\"Id\":\"UCMfwlaPLGMn44BKvHv15yzA\",\"Title\":\"Tamasha TV\"", saved);
            Assert.Contains("Tamasha TV\n", Screen);

            // The next visit reads the saved list instead, here one channel, and its title lets
            // that channel's videos through search.
            Preferences.Set("Channels", "[{\"Id\":\"UCsitara\",\"Title\":\"Sitara Classics\",\"LogoUrl\":\"http://img.test/UCsitara.jpg\"}]");
            Do("back", "open ChannelsListMainPage");
            Assert.Single(Numbers("row"));
            Assert.Contains("image http://img.test/UCsitara.jpg\n  Sitara Classics\n", Screen);
            Do(Number("icon_search"), "1 mehndi");
            Assert.Contains("Purani Mehndi 1", Screen);
            Assert.DoesNotContain("Dil Mehndi", Screen);
        }

        /// <summary>
        /// Shuts this test's own server after the base clean-up; own is null in tests that never
        /// started one.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            own?.Dispose();
        }
    }
}
