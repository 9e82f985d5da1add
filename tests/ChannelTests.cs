/*
 * Drives the app through AppTest's printed screen to check how channels are found, added, refused,
 * opened and deleted, and what ends up saved. Each test seeds preferences, calls Start, then
 * issues commands with Do and Answer and reads Screen. SavedIds decodes the ChannelsData
 * preference so the stored order can be compared. Several tests also check that Seen holds no "off
 * the main thread" report.
 */
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xunit;
using Channel = YoutubeExplode.Models.Channel;

namespace LorviDor.Tests
{
    public class ChannelTests : AppTest
    {
        /// <summary>
        /// Reads ChannelsData as a JSON array of channels, defaulting to an empty array, and joins
        /// the ids with commas, so one string checks both membership and order, for example
        /// DramaNagar + ",UCrangeen".
        /// </summary>
        static string SavedIds() =>
            string.Join(",", JsonConvert.DeserializeObject<Channel[]>(Preferences.Get("ChannelsData", "[]")).Select(c => c.Id));

        [Fact]
        public void AddChannelsFoundBySearch()
        {
            // With FirstLaunch already set to No, the test expects a question at start that it
            // answers Yes before it reaches the search bar.
            Preferences.Set("FirstLaunch", "No");
            Start();
            Answer("Yes");
            Do(Number("search bar") + " serials");
            Assert.Contains("image http://img.test/" + DramaNagar + ".jpg\n  Drama Nagar\n  41 videos\n", Screen);
            Assert.Contains("Rangeen Drama\n  3 videos\n", Screen);
            Assert.Contains("Pakistani drama serials", Screen);

            // Adding a found channel removes its row from the results, and the saved list keeps
            // the order in which channels were added.
            Do(NumberOf("Drama Nagar", "add_icon.png"));
            Assert.DoesNotContain("Drama Nagar", Screen);
            Do(NumberOf("Rangeen Drama", "add_icon.png"));
            Assert.Equal(DramaNagar + ",UCrangeen", SavedIds());

            // After going back, the Channels tab lists both added channels, with the first one in
            // frame [3].
            Do("back");
            Assert.Contains("[3] frame\n  image http://img.test/" + DramaNagar + ".jpg\n  Drama Nagar\n", Screen);
            Assert.Contains("Rangeen Drama", Screen);
            Assert.DoesNotContain("off the main thread", Seen);
        }

        [Fact]
        public void AddPageOpensChannelAndRefusesSavedUnknownAndUnmatched()
        {
            // DramaNagar is saved before start, so adding it again from the results must be
            // refused.
            Saved(DramaNagar);
            Start();
            Do(Number("add_icon.png"));
            // A query with no match shows no rows at all.
            Do(Number("search bar") + " xyzzy");
            Assert.DoesNotContain("row", Screen);
            Do(Number("search bar") + " serials");
            Do(NumberOf("Rangeen Drama", "youtube_button.png"));
            Assert.Contains("~ opened https://www.youtube.com/user/rangeen", Screen);

            // A channel already in ChannelsData is refused with an alert and dropped from the
            // results.
            Do(NumberOf("Drama Nagar", "add_icon.png"));
            Assert.Contains("ALERT Status: Sorry! this channel cannot be add, Maybe it already existed", Screen);
            Answer("OK");
            Assert.DoesNotContain("Drama Nagar", Screen);

            // With the server disposed, the next add fails, shows the try-again alert and leaves
            // the saved list as it was.
            YouTube.Dispose();
            Do(NumberOf("Rangeen Drama", "add_icon.png"));
            Assert.Contains("ALERT Error!: Please try again later...", Screen);
            Answer("OK");
            Assert.Equal(DramaNagar, SavedIds());
            Assert.DoesNotContain("off the main thread", Seen);
        }

        [Fact]
        public void AddToCacheCreatesAppendsAndRefusesSavedId()
        {
            // AddToCache is called directly: a new key creates the list and a new id appends. An
            // id already present returns false and does not replace the stored title, as the final
            // "a|A" shows.
            Assert.True(TV.HelperMethods.AddToCache("key", new Channel { Id = "a", Title = "A" }));
            Assert.True(TV.HelperMethods.AddToCache("key", new Channel { Id = "b", Title = "B" }));
            Assert.False(TV.HelperMethods.AddToCache("key", new Channel { Id = "a", Title = "Other" }));
            Assert.Equal(new[] { "a|A", "b|B" }, JsonConvert.DeserializeObject<Channel[]>(Preferences.Get("key", null)).Select(c => c.Id + "|" + c.Title));
        }

        [Fact]
        public void AddPopularChannelOfferedUntilSaved()
        {
            // With no channels saved, every popular channel is offered. After Silsila TV is added
            // it no longer appears in the action sheet, and Cancel adds nothing.
            Saved();
            Start();
            Do(Number("add_icon.png"));
            Do(Number("Select From Popular Channels"));
            Assert.Contains("ACTION SHEET Select Channel", Screen);
            Assert.Contains("[16] Tamasha TV [17] Cancel", Screen);
            Answer("Silsila TV");
            Assert.Contains("ALERT Status: Channel Added", Screen);
            Answer("OK");

            Do(Number("Select From Popular Channels"));
            Assert.DoesNotContain("Silsila TV", Screen);
            Answer("Cancel");
            Assert.DoesNotContain("ALERT", Screen);
            Assert.Equal(SilsilaTv, SavedIds());
        }

        [Fact]
        public void ChannelsTabDeletesOpensAndSearches()
        {
            Saved(DramaNagar, SilsilaTv);
            // A preference under DramaNagar's id lets the test check that deleting the channel
            // also removes that cached entry.
            Preferences.Set(DramaNagar, "[]");
            Start();
            Do(NumberOf("Drama Nagar", "delete_icon.png"));
            Assert.DoesNotContain("Drama Nagar", Screen);
            Assert.Equal(SilsilaTv, SavedIds());
            Assert.False(Preferences.ContainsKey(DramaNagar));

            // Tapping a saved channel opens its playlists page, and the find icon on the tab opens
            // search.
            Do(NumberOf("Silsila TV"));
            Assert.Contains("== LandscapePlaylistPage", Screen);
            Assert.Contains("Dil\n  Videos : 3 videos", Screen);
            Do("back");
            Do(Number("find_icon.png"));
            Assert.Contains("== SearchPage", Screen);
        }
    }
}
