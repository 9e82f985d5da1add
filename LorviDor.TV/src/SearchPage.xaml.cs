/*
 * Runs a YouTube video search, keeps only the results from one channel or from a list of channels,
 * and shows them in a list the user can tap to play. Both constructors bind the shared `info`
 * collection to the list and build a YoutubeClient. Which constructor is used decides whether
 * `channelList` starts out set. When the search button is pressed, the picker selection can
 * replace `channelList`; results are then fetched, filtered, sorted newest first and appended to
 * `info` while a progress dialog is shown. Tapping an item asks which player to use and opens a
 * landscape player page.
 */
using Acr.UserDialogs;
using Octane.Xamarin.Forms.VideoPlayer;
using LorviDor.TV.Landscape;
using LorviDor.TV.Portrait;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YoutubeExplode;
using YoutubeExplode.Models;

namespace LorviDor.TV
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        /// <summary>
        /// Bound as the list's items source, so clearing or adding here updates the list on screen;
        /// the mobile player also receives a copy of it.
        /// </summary>
        ObservableCollection<VideoInfo> info = new ObservableCollection<VideoInfo>();

        IUserDialogs dialog = UserDialogs.Instance;
        /// <summary>
        /// When non-null, results are kept only if their lower-cased author is in this list, so
        /// entries match only if stored in lower case.
        /// </summary>
        public List<string> channelList;

        YoutubeClient client;

        public static SearchType _searchType;
        public string _channelTitle = "";
        public string _channelCleanTitle = "";

        public SearchPage(string channelTitle)
        {
            InitializeComponent();
            searchResultList.ItemsSource = info;
            searchResultList.ItemTapped += SearchResultList_ItemTapped;
            
            _channelCleanTitle = channelTitle;
            // Wraps a non-empty title in quotes as a query prefix, e.g. Abc becomes "Abc":
            // followed by a space; null or empty gives no prefix.
            _channelTitle = !string.IsNullOrEmpty(channelTitle) ? "\""+channelTitle + "\": " : "";

            // A 40 second timeout bounds each request made by the client.
            var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(40) };
            client = new YoutubeClient(httpClient);

            // Show Facebook Ad Interstitials in background  
            DependencyService.Get<IFacebookAdInterstitial>().ShowAd();

            /* Display Channel Name. */
            searchTypePicker.Items.Add(channelTitle);
            
            // With more than one picker item and index 1 selected, a search sets channelList to
            // null, so results are filtered by this channel's exact title.
            searchTypePicker.SelectedIndex = 1;
            ChannelTitle.Text = "Search In: " + channelTitle;
            ChannelTitle.IsVisible = true;

            searchBar.PlaceholderColor = Color.Black;
            searchBar.Focus();
        }

        public SearchPage(List<string> channelTitlesList)
        {
            InitializeComponent();
            searchResultList.ItemsSource = info;
            searchResultList.ItemTapped += SearchResultList_ItemTapped;

            /* Cache Channel List if you are Searching by channelsList  */
            channelList = channelTitlesList;

            var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(40) };
            client = new YoutubeClient(httpClient);
            
            ChannelTitle.Text = "Searching In All Channels ( 20+ )";
            this.ChannelTitle.IsVisible = true;
            // With more than one picker item, index 0 makes a search replace channelList with
            // MainPage.channelTitles; otherwise the list passed in stays in use.
            this.searchTypePicker.SelectedIndex = 0;
            // Show Facebook Ad Interstitials in background  
            DependencyService.Get<IFacebookAdInterstitial>().ShowAd();
            
            searchBar.PlaceholderColor = Color.Black;
            searchBar.Focus();
        }

        private async void SearchResultList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (VideoInfo)e.Item;

            // Not awaited, so the tap handler returns before the user chooses a player.
            AskForPlayerSelection(item, e);
            
        }

        async void AskForPlayerSelection(VideoInfo video, ItemTappedEventArgs e)
        {
            var playerType = await DisplayActionSheet("Play With?", null, null, "Mobile Player - Default (Fast)", "Youtube App Player");
            // The action sheet gives null when dismissed without a choice, and then nothing is
            // opened.
            if (playerType != null)
            {
                if (playerType.StartsWith("Youtube"))
                {
                    Navigation.PushAsync(new LandscapeYTPlayerPage(video.VideoId));
                }
                else if (playerType.StartsWith("Mobile"))
                {
                    // Passes a snapshot of the current results, so later searches do not change
                    // the list the player received.
                    Navigation.PushAsync(new LandscapeMediaPlayerPage(video.VideoId, info.ToList()));
                }

            }
        }

        async void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            HelperMethods.CheckAds(adView, facebookAdView, true, false);
            // The picker overrides channelList only when it holds more than one item.
            if (this.searchTypePicker.SelectedIndex == 0 && this.searchTypePicker.Items.Count > 1)
            {
                channelList = MainPage.channelTitles;
            }
            else if (this.searchTypePicker.Items.Count > 1 && this.searchTypePicker.SelectedIndex == 1)
            {
                channelList = null;
            }

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Cancelling the dialog leaves the search page as well.
                var progress = dialog.Progress(new ProgressDialogConfig() {
                    CancelText = "\n\n->Cancel<-",
                    OnCancel = ()=>
                    {
                        Navigation.PopAsync();
                    }
                });
                
                progress.Title = "Searching...";

                try
                {
                    info.Clear();
                    progress.Show();
                    // The query is the quoted channel prefix plus the typed text, and up to 2
                    // pages of results are requested.
                    var videosResult = await client.SearchVideosAsync(_channelTitle + searchBar.Text, 2);

                    var count = 0;
                    progress.Title = "Loading..";
                    var result = new List<Video>();
                    if (channelList != null)
                    {
                        if (videosResult != null)
                        {
                            foreach (var item in videosResult)
                            {
                                if (channelList.Contains(item.Author.ToLower()))
                                {
                                    result.Add(item);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Exact, case-sensitive comparison of the author with the untouched
                        // channel title.
                        result = videosResult != null ? videosResult.Where(r => r.Author == _channelCleanTitle).ToList() : null;
                    }

                    // Sorts by upload day only; the sort is stable, so videos from the same day
                    // keep their search order.
                    foreach (var r in result.OrderByDescending(r => r.UploadDate.Date))
                    {
                        count += 1;

                        // Durations are shown as hours, minutes and seconds, e.g. 75.5 minutes
                        // becomes 01:15:30.
                        info.Add(
                             new VideoInfo
                             {

                                 Title = r.Title,
                                 VideoId = r.Id,
                                 Detail = "Duration: [ " + TimeSpan.FromMinutes(r.Duration.TotalMinutes).ToString(@"hh\:mm\:ss") + " ] -> Date: [" + r.UploadDate.ToString("MMM-dd-yyyy hh:mm tt") + "]",
                                 Thumbnail = $"{r.Thumbnails.LowResUrl}",
                                 Duration = $"{TimeSpan.FromMinutes(r.Duration.TotalMinutes).ToString(@"hh\:mm\:ss")}",
                             });
                        // The short delay yields so the list and the progress title can redraw
                        // between items.
                        await Task.Delay(10);
                        progress.Title = $"{count} of {result.Count()} Loaded...";
                        // Integer arithmetic truncates, e.g. 3 of 8 gives 300/8 = 37 percent.
                        progress.PercentComplete = (count*100)/result.Count();
                    }

                    // Tells apart an empty search from a search whose results were all removed by
                    // the channel filter, which is the next case.
                    if (result == null || videosResult.Count == 0)
                    {
                        await DisplayAlert("Search Result", $"Sorry! no Video found - [ {searchBar.Text} ]", "OK");
                        this.searchBar.Text = "";
                    }

                    else if (videosResult.Count > 0 && result.Count <= 0)
                    {
                        await DisplayAlert("Result", $"We found {videosResult.Count} results, but no pakistand Dramas found by the name of {this.searchBar.Text}\nPlease refine your search query and try again", "OK");
                        searchBar.Focus();
                    }

                }
                catch (Exception)
                {
                    // Any exception is reported as a connectivity problem, and the page is closed.
                    await DisplayAlert("Connection Error!", "Please check your internet connectivity", "OK");
                    Navigation.PopAsync(animated: true);
                }

                // Runs after both a completed search and a caught error, so the dialog does not
                // stay open.
                progress.Hide();
                progress.Dispose();
            }
            else
            {
                await DisplayAlert("Connection Error", "Sorry! you are not connected to internet", "OK");
                Navigation.PopAsync(animated: true);
            }


        }

        public enum SearchType
        {
            Channels,
            Playlists,
            Videos
        }
        
    }
}
