/*
 * Shows a channel's playlists in a list view, with a shared progress dialog tracking the load.
 * Each constructor wires the list events, creates the dialog and starts LoadData. LoadData checks
 * connectivity and calls LoadVideos. LoadVideos fills the bound collection through
 * AddChannelsPlaylistsToDataSource, which maps each playlist returned by
 * Youtube.ChannelPlaylists.Playlist.GetPlaylistsAsync to a VideoInfo. It then requests an ad, ends
 * refreshing, and hides and disposes the dialog. Tapping an item opens LandscapeVideosPlaylistPage
 * for that playlist id.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using LorviDor.TV.Landscape;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YoutubeExplode;
using Youtube.ChannelPlaylists;

namespace LorviDor.TV
{
    [DesignTimeVisible(false)]
    public partial class ChannelPlaylistsMainPage : ContentPage
    {
        /// <summary>
        /// Bound as the list view's ItemsSource, so every Add or Clear on it updates the list
        /// directly.
        /// </summary>
        ObservableCollection<VideoInfo> _videosList;

        readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Set only by the two-argument constructor; it is the id passed to GetPlaylistsAsync and
        /// also the Preferences key for this channel.
        /// </summary>
        private string _channelId = "";

        IUserDialogs dlg = UserDialogs.Instance;
        /// <summary>
        /// Shared by the loading methods, which update its Title and PercentComplete while items
        /// arrive.
        /// </summary>
        IProgressDialog progress;

        private string _channelTitle = "";

        public ChannelPlaylistsMainPage()
        {
            InitializeComponent();
            videoListView.ItemTapped += VideoListView_ItemTapped;
            _videosList = new ObservableCollection<VideoInfo>();
            videoListView.ItemsSource = _videosList;
            progress = dlg.Progress("Initializing Playlists");
            DependencyService.Get<IFacebookAdInterstitial>().ShowAd();
            // LoadData is async void, so the constructor returns before loading ends; unlike the
            // other constructor, this one hooks neither refreshing nor the search button.
            LoadData();
        }

        public ChannelPlaylistsMainPage(string channelId, string channelTitle)
        {
            InitializeComponent();
            _channelId = channelId;
            videoListView.ItemTapped += VideoListView_ItemTapped;
            _videosList = new ObservableCollection<VideoInfo>();
            videoListView.ItemsSource = _videosList;
            videoListView.Refreshing += VideoListView_Refreshing;

            var c = new ProgressDialogConfig();
            c.CancelText = "\n\nCancel";
            c.Title = "Initializing Playlists Please Wait";
            // Cancelling the progress dialog leaves this page.
            c.OnCancel = () =>
            {
                Navigation.PopAsync();
            };
            progress = dlg.Progress(c);
            _channelTitle = channelTitle;
            searchFAButton.Clicked += SearchFAButton_Clicked;
            LoadData();
        }

        private async void VideoListView_Refreshing(object sender, System.EventArgs e)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                _videosList.Clear();
                // Removes the string stored under this channel id, the same key
                // LoadPlaylistDataFromCache deserializes, before reloading from the network.
                if (Preferences.Get($"{_channelId}", null) != null)
                {
                    Preferences.Remove($"{_channelId}");
                }
                await LoadVideos();
            }
        }


        private void SearchFAButton_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new SearchPage(_channelTitle));
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(() =>
            {
                adView?.LoadAdsRequest?.Invoke();
            });
        }

        protected async void LoadData()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await LoadVideos();
                }
                else
                {
                    // Without internet access the dialog is hidden first so the alert is visible,
                    // then the whole stack returns to the root page.
                    progress.Hide();
                    await DisplayAlert("Internt Error!", "Sorry! your internet connection is not working, please connect to internet and then try", "OK");
                    Navigation.PopToRootAsync(true);

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Netwrok Erro!", "Please check your internet connection and make sure you have access to youtube", "OK");
                Navigation.PopToRootAsync(true);
            }
        }



        public async Task LoadVideos()
        {
            try
            {

                // An empty message makes the method fall back to its default title.
                await AddChannelsPlaylistsToDataSource("");

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error!", "Connection Error: \n" + ex.Message, "OK");
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                adView.LoadAdsRequest.Invoke();
            });

            // Stops the pull-to-refresh spinner whether loading succeeded or the error alert was
            // shown.
            videoListView.IsRefreshing = false;
            progress.Hide();
            progress.Dispose();
        }


        /// <summary>
        /// Rebuilds the list from JSON stored under the channel id, adding items with a short delay
        /// each. When expiry is null it stores a date three days ahead under the "_ExpiryDate" key.
        /// </summary>
        private async Task LoadPlaylistDataFromCache(string expiry)
        {
            double count = 0;

            var jString = Preferences.Get($"{_channelId}", null);
            var playlists = JsonConvert.DeserializeObject<ObservableCollection<VideoInfo>>(jString);
            foreach (var p in playlists)
            {
                _videosList.Add(p);
                await Task.Delay(10); count++;
                // With three items the percentages are ceil(33.3)=34, ceil(66.7)=67, then 100.
                progress.PercentComplete = (int)Math.Ceiling((count * 100) / playlists.Count);
            }

            if (expiry == null)
            {
                var ExpiryDate = DateTime.Today.AddDays(3).ToShortDateString();
                Preferences.Set($"{_channelId}_ExpiryDate", ExpiryDate);
            }
        }


        private async Task AddChannelsPlaylistsToDataSource(string progressMsg)
        {
            double count = 0;
            progress.Title = string.IsNullOrWhiteSpace(progressMsg) ? "Checking for Dramas" : progressMsg;
            // Declared as null first so the lambda can refer to itself and unsubscribe after the
            // first RequestCompleted on the static event.
            EventHandler requestCompleted = null;
            requestCompleted = (object ss, System.EventArgs ee) =>
            {
                Youtube.ChannelPlaylists.Playlist.RequestCompleted -= requestCompleted;
                progress.Title = $"Processing Videos";
            };
            Youtube.ChannelPlaylists.Playlist.RequestCompleted += requestCompleted;

            // Assigned rather than subscribed, so it replaces any earlier callback and reports the
            // running processed count in the title.
            Youtube.ChannelPlaylists.Playlist.ElementsProcessed = (c) =>
            {
                progress.Title = $"{c} Processed so for";
            };
            var info = await Youtube.ChannelPlaylists.Playlist.GetPlaylistsAsync(_channelId);
            progress.Title = $"Loading Now";
            foreach (var p in info)
            {
                VideoInfo v = new VideoInfo();
                v.Title = p.Title;
                // The playlist id is stored in VideoId, which the item-tap handler reads back.
                v.VideoId = p.PlaylistId;
                v.Detail = p.CountLabel;

                _videosList.Add(v);
                await Task.Delay(5); count++;
                // With four playlists the percentages run 25, 50, 75, 100.
                progress.PercentComplete = (int)Math.Ceiling((count * 100) / info.Count);
            }
        }

        private void VideoListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is cast to VideoInfo; its VideoId holds the playlist id set when the
            // list was filled.
            var playlistId = (e.Item as VideoInfo).VideoId;
            this.Navigation.PushAsync(new LandscapeVideosPlaylistPage(playlistId, _channelTitle));

        }
    }
}
