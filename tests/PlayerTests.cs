/*
 * Checks which stream each player picks and where each player goes next. Play walks from the
 * Channels tab into a playlist and answers the player question. Push puts a player page straight
 * onto the app's navigation, starting the app first if needed, and See reprints until the slow
 * page shows the expected text. Stream builds the id and itag part of a URL, so tests can spot
 * which stream a player got. Environment variables set the installed apps and the catalogue URL
 * that the app reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorviDor.TV;
using LorviDor.TV.Landscape;
using Xamarin.Forms;
using Xunit;
using YouTube.StandIn;

namespace LorviDor.Tests
{
    /// <summary>The mobile player, the YouTube app player and the web player.</summary>
    public class PlayerTests : AppTest
    {
        /// <summary>
        /// Selected is a regex for the selected row's marker, the line after it, and the indent
        /// before the title, so Assert.Matches checks which list entry is highlighted.
        /// </summary>
        const string Mobile = "Mobile Player - Default (Fast)", App = "Youtube App Player", Selected = @"row \(selected\)\n.*\n\s*";

        string Tap(string text) => Do(NumberOf(text));

        /// <summary>
        /// The trailing &amp; keeps itag=18 from also matching a longer code such as itag=180, and
        /// it does the same for ids. itag defaults to 18.
        /// </summary>
        static string Stream(string id, int itag = 18) => $"id={id}&itag={itag}&";

        /// <summary>Reprints while the app still loads, as a user waits for the screen, until it shows the text.</summary>
        void See(string text)
        {
            // Tries up to ten empty commands, each of which reprints the screen, before the
            // assertion fails with the last screen.
            for (int i = 0; i < 10 && !Screen.Contains(text); i++)
                Do("");
            Assert.Contains(text, Screen);
        }

        /// <summary>From the Channels tab, opens Silsila TV's playlist "Dil" and plays the video with the player.</summary>
        void Play(string video, string player)
        {
            Saved(SilsilaTv);
            Start();
            foreach (var text in new[] { "Silsila TV", "Dil", video })
                Tap(text);
            Answer(player);
        }

        static List<VideoInfo> Videos(params string[] ids) =>
            ids.Select(id => new VideoInfo { VideoId = id, Title = "Title " + id, Thumbnail = $"http://img.test/{id}.jpg" }).ToList();

        /// <summary>Pushes a page on the app's navigation as a caller would.</summary>
        void Push(Func<Page> page)
        {
            // Starts an app only when none is running, so one test can push several pages in turn
            // on the same app.
            if (Phone.App == null)
            {
                Saved(SilsilaTv);
                Start();
            }
            // The page is pushed on the main thread through OnMain, and the empty Do then reprints
            // the screen with the new page.
            Phone.OnMain(() => Phone.App.MainPage.Navigation.PushAsync(page()));
            Do("");
        }

        /// <summary>
        /// Builds the video list twice from the same ids, so the page gets a current video and a
        /// list that are equal but separate objects.
        /// </summary>
        void WebPlayer(int index, params string[] ids) => Push(() => new PlayVideoPage(Videos(ids)[index], Videos(ids), index));

        [Fact]
        public void MobilePlayerPlaysChosenThenTappedVideoThenNextOnesAndClosesAfterLast()
        {
            // The player plays the chosen video first, then the tapped one. Each end plays the
            // next entry, 3 then 2 then 1, and the end of 1 closes the player.
            Play("Dil Mehndi 2", Mobile);
            See("video player: " + YouTube.Url + "/videoplayback?" + Stream("dilMehndi2"));
            Assert.Contains("[Playing]", Screen);
            Assert.Matches(Selected + "Dil Mehndi 2", Screen);
            Tap("Dil Mehndi 3");
            See(Stream("dilMehndi3"));
            Do("end");
            See(Stream("dilMehndi2"));
            Assert.Matches(Selected + "Dil Mehndi 2", Screen);
            Do("end");
            See(Stream("dilMehndi1"));
            Do("end");
            See("== LandscapeVideosPlaylistPage");
        }

        [Fact]
        public void YouTubeAppPlayerStartsTheAppAndClosesWhenTheUserComesBack()
        {
            // Only the YouTube package is listed as installed, so the App player starts it with a
            // VIEW intent for the video. Coming back from that app closes the player.
            Environment.SetEnvironmentVariable("PHONE_INSTALLED_APPS", "com.google.android.youtube");
            Play("Dil Mehndi 2", App);
            Assert.Contains("~ started activity: android.intent.action.VIEW vnd.youtube:dilMehndi2 extras={force_fullscreen=True, force_finishOnEnd=True}"
                + " flags=NoHistory, NewTask, ExcludeFromRecents, NoUserAction, ClearTask", Screen);
            Assert.Contains("(another app is showing", Screen);
            Do("back");
            See("== LandscapeVideosPlaylistPage");
        }

        [Fact]
        public void WebPlayerPlaysLowMuxedStreamAndMovesByScriptAndTap()
        {
            WebPlayer(0, "dilMehndi1", "dilMehndi2", "dilMehndi3");
            See("web view video: " + YouTube.Url + "/videoplayback?" + Stream("dilMehndi1"));
            // The qualities line lists every stream of the video and stars the chosen one. Here
            // 360p is taken over 720p because it is the first stream at 360 or less.
            Assert.Contains("(base file:///android_asset/)\nqualities: 720p | 360p* | 240p", Screen);
            Assert.Matches(Selected + "Title dilMehndi1", Screen);
            Do("js next");
            See(Stream("dilMehndi2"));
            Assert.Matches(Selected + "Title dilMehndi2", Screen);
            Do("js prev");
            See(Stream("dilMehndi1"));
            Tap("Title dilMehndi3");
            See(Stream("dilMehndi3"));
            // Next from the last video wraps around to the first.
            Do("js next");
            See(Stream("dilMehndi1"));
        }

        [Fact]
        public void BothPlayersTakeTheFirstStreamOf360pOrLess_WithoutOneTheySayNoVideo()
        {
            // In this catalogue the first stream is 1080, then 240, then 360. "First stream of
            // 360p or less" therefore picks 36 at 240 over the later 18 at 360.
            var data = new Catalogue();
            foreach (var (code, height) in new[] { ("37", 1080), ("36", 240), ("18", 360) })
                data.Formats[code] = new CatalogueFormat { Height = height, Mime = "video/mp4", Quality = height + "p" };
            data.Videos.Add(new CatalogueVideo { Id = "lowFirst", Title = "Low First", Duration = "00:10:00", Streams = { 37, 36, 18 } });
            using (var own = YouTubeServer.Start(data))
            {
                // Points the app at this catalogue's server for the two players below, then back
                // at the shared server.
                Environment.SetEnvironmentVariable("YOUTUBE_URL", own.Url);
                Push(() => new LandscapeMediaPlayerPage("lowFirst", Videos("lowFirst")));
                See("video player: " + own.Url + "/videoplayback?" + Stream("lowFirst", 36));
                Do("back");
                WebPlayer(0, "lowFirst");
                See("web view video: " + own.Url + "/videoplayback?" + Stream("lowFirst", 36));
                Assert.Contains("qualities: 1080p | 240p* | 360p", Screen);
                Do("back");
            }

            Environment.SetEnvironmentVariable("YOUTUBE_URL", YouTube.Url);
            // Back on the shared catalogue, a video with no low stream raises an alert instead of
            // playing and leaves no progress dialog open.
            Push(() => new LandscapeMediaPlayerPage("khamoshiHigh", Videos("khamoshiHigh")));
            See("ALERT Video: Sorry! no video in low format");
            Assert.Contains("video player: (no source)", Screen);
            Assert.DoesNotContain("progress:", Screen);
            Answer("OK");
            Do("back");
            // A video whose lookup fails says so too.
            Push(() => new LandscapeMediaPlayerPage("khamoshiNone", Videos("khamoshiNone")));
            See("ALERT Video: Sorry! no video in low format");
            Assert.DoesNotContain("progress:", Screen);
            Answer("OK");
            Do("back");
            // If the web player's first video cannot be looked up, it raises an alert, and after
            // OK the app is back on the main tabs.
            WebPlayer(0, "khamoshiNone", "dilMehndi1");
            See("ALERT Video Error: Unable to Play video in low format");
            Answer("OK");
            See("== TabbedMainPage");
        }

        [Fact]
        public void FromTheLastVideo_WebNextWrapsAndPrevStaysAtFirst_MobileEndCloses()
        {
            // Starts at index 2, the last video. Next wraps to the first, prev at the first stays
            // there, so the following next gives the second.
            WebPlayer(2, "dilMehndi1", "dilMehndi2", "dilMehndi3");
            See(Stream("dilMehndi3"));
            Do("js next");
            See(Stream("dilMehndi1"));
            Do("js prev");
            Do("js next");
            See(Stream("dilMehndi2"));

            // A new Phone replaces the disposed one, so Play's Start runs a fresh app for the
            // mobile half of this test.
            Phone.Dispose();
            Phone = new LorviDor.Phone.Phone();
            Play("Dil Mehndi 1", Mobile);
            See(Stream("dilMehndi1"));
            // Ending the last video closes the mobile player instead of wrapping around as the web
            // player does.
            Do("end");
            See("== LandscapeVideosPlaylistPage");
        }

        [Fact]
        public void YouTubeApp_TvAppAlsoPlays_WithoutAnyAppYesOpensWatchAddressAndNoGoesBack()
        {
            // The TV app package alone is enough for the App player to start the VIEW intent.
            Environment.SetEnvironmentVariable("PHONE_INSTALLED_APPS", "com.google.android.youtube.tv");
            Play("Dil Mehndi 3", App);
            Assert.Contains("~ started activity: android.intent.action.VIEW vnd.youtube:dilMehndi3 ", Screen);
            Do("back");

            // With neither package installed, the App player asks the user. Yes Please opens the
            // watch address and shows the not-installed message, while No Thanks returns to the
            // playlist without opening anything.
            Environment.SetEnvironmentVariable("PHONE_INSTALLED_APPS", "com.other.app");
            Tap("Dil Mehndi 3");
            Answer(App);
            See("ALERT App Erro!");
            Answer("Yes Please");
            Assert.Contains("~ opened https://www.youtube.com/watch?v=dilMehndi3", Screen);
            Assert.Contains("Sorry! you dont have youtube installed...", Screen);
            Assert.DoesNotContain("started activity", Screen);
            Do("back");
            Tap("Dil Mehndi 2");
            Answer(App);
            Answer("No Thanks");
            See("== LandscapeVideosPlaylistPage");
            Assert.DoesNotContain("opened", Screen);
        }
    }
}
