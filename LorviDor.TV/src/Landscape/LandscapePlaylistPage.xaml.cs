/*
 * Shows a channel's playlists as tappable thumbnail cards and lets the user save any of them to a
 * favorites list. The constructor builds the two card commands and a progress dialog, then queues
 * LoadData, which checks connectivity and calls LoadVideos. LoadVideos reads a per-channel JSON
 * cache from Preferences or fetches fresh data through Playlist. Both paths append to _videosList
 * and call RenderVideoThumbnails, which builds each card on the main thread. A separate
 * "_ExpiryDate" preference decides when the cache is discarded and refetched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.LatestVersion;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Youtube.ChannelPlaylists;

namespace LorviDor.TV.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandscapePlaylistPage : ContentPage
    {
        /// <summary>
        /// Items in render order; after a fetch this collection is serialized as the channel's
        /// cache.
        /// </summary>
        ObservableCollection<VideoInfo> _videosList;
        readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Page-level loading dialog, created in the constructor and hidden and disposed at the end
        /// of LoadVideos; FavCommandExecution uses its own local dialog instead.
        /// </summary>
        IProgressDialog progress;
        string _channelId = "";
        IUserDialogs dlg = UserDialogs.Instance;
        Command tapCommand;
        Command favCommand;
        string _channelTitle = "";
        public LandscapePlaylistPage(string channelId, string channelTitle)
        {
            InitializeComponent();
            tapCommand = new Command<VideoInfo>(TapFrame_Command);
            _channelId = channelId;
            _videosList = new ObservableCollection<VideoInfo>();
            // Cancelling hides the dialog and pops this page, abandoning the load that is still
            // running.
            var c = new ProgressDialogConfig()
            {
                CancelText = "\n\n-> Cancel <-",
                OnCancel = () =>
                {
                    progress.Hide();
                    Navigation.PopAsync();
                },
                Title = "Loading Playlists Please Wait"
            };
            favCommand = new Command<VideoInfo>(FavCommandExecution);
            progress = dlg.Progress(c);
            _channelTitle = channelTitle;
            searchFAButton.Clicked += SearchFAButton_Clicked;
            // The constructor cannot await, so loading is queued to run on the main thread after
            // construction finishes.
            Device.BeginInvokeOnMainThread(() => {
                LoadData();
            });
        }
        void FavCommandExecution(VideoInfo info)
        {
            // Runs on a background task so the button returns at once; favorites live as one JSON
            // list under "FavPlaylists", and duplicates are matched by VideoId, which holds the
            // playlist id here.
            Task.Run(async() =>
            {
                var progress = dlg.Progress(new ProgressDialogConfig { AutoShow = false });
                progress.Title = "Saving...";
                progress.Show();
                // A null value means no favorites have been saved yet, so a new single-item list
                // is started.
                var favs = Preferences.Get("FavPlaylists", null);
                if(favs != null)
                {
                    var videos = JsonConvert.DeserializeObject<List<VideoInfo>>(favs);
                    if(!videos.Exists(f=> f.VideoId == info.VideoId))
                    {
                        // Stamps the channel title onto the same item object the card holds before
                        // saving it.
                        info.ChannelTitle = _channelTitle;
                        videos.Add(info);
                        string json = JsonConvert.SerializeObject(videos);
                        Preferences.Set("FavPlaylists", json);
                        progress.Title = "Favorite Marked...";
                        // Keeps the result message visible for two seconds before the dialog
                        // closes.
                        await Task.Delay(2000);
                    }
                    else
                    {
                        progress.Title = "Already Marked as Favorite...";
                        await Task.Delay(2000);
                    }
                }
                else
                {
                    List<VideoInfo> videos = new List<VideoInfo>();
                    info.ChannelTitle = _channelTitle;
                    videos.Add(info);
                    string json = JsonConvert.SerializeObject(videos);
                    Preferences.Set("FavPlaylists", json);
                    progress.Title = "Favorite Marked...";
                    await Task.Delay(2000);
                }
                await Task.Delay(10);
                progress.Hide();
            });
        }
        void TapFrame_Command(VideoInfo video) {   
            // VideoId carries the playlist id set in AddChannelsPlaylistsToDataSource.
            Navigation.PushAsync(new LandscapeVideosPlaylistPage(video.VideoId, _channelTitle));
        }
        void SearchFAButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SearchPage(_channelTitle));
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Ads are refreshed every time the page appears, not only on first load.
            HelperMethods.CheckAds(adView, facebookAdView, true, false);
        }
        protected async void LoadData()
        {
            try
            {
                // Any state other than full Internet access is treated as offline.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await LoadVideos();
                    return;
                }
                else
                {
                    progress.Hide();
                    await DisplayAlert("Internt Error!", "Sorry! your internet connection is not working, please connect to internet and then try", "OK");
                    Navigation.PopToRootAsync();
                }
            }
            catch (Exception)
            {
                progress.Hide();
                await DisplayAlert("Netwrok Erro!", "Please check your internet connection and make sure you have access to youtube", "OK");
                Navigation.PopToRootAsync();
            }
        }
        public async Task LoadVideos()
        {
            try
            {
                progress.Show();
                var expiry = Preferences.Get(_channelId + "_ExpiryDate", null);
                // The expiry is stored as a short date string, so it is parsed back with the
                // current culture.
                var expired = expiry == null ? (DateTime?)null : DateTime.Parse(expiry);
                var data = Preferences.Get(_channelId ?? "", null);
                // The cache is ignored from the expiry day onward; for example, an expiry set on
                // day D reads D+3, and on D+3 the check is true and data is refetched. Without an
                // expiry the cache is used.
                data = (expired.HasValue ? expired.Value <= DateTime.Today : false) ? null : data;
                if (data == null)
                {
                    await AddChannelsPlaylistsToDataSource("");
                    var playlistsData = JsonConvert.SerializeObject(_videosList);
                    Preferences.Set(_channelId ?? "", playlistsData);
                    // Removing the expiry makes the next cached load stamp a new one, so the
                    // three-day countdown starts at the first cache read, not at fetch time.
                    Preferences.Remove(_channelId + "_ExpiryDate");
                }
                else
                {
                    await LoadPlaylistDataFromCache(expiry);
                }
            }
            catch(Exception)
            {
                _videosList.Clear();
                layoutContainer.Children.Clear();
                await AddChannelsPlaylistsToDataSource("Re-Checking for Dramas");
                Preferences.Set(_channelId ?? "", JsonConvert.SerializeObject(_videosList));
                Preferences.Remove(_channelId + "_ExpiryDate");
            }
            // The dialog is disposed here, so it serves only this one load.
            progress.Hide();
            progress.Dispose();
        }
        async Task LoadPlaylistDataFromCache(string expiry)
        {
            // Reads the same key LoadVideos found non-null.
            var playlists = JsonConvert.DeserializeObject<ObservableCollection<VideoInfo>>(Preferences.Get(_channelId ?? "", null));
            foreach (var item in playlists)
            {
                _videosList.Add(item);
                RenderVideoThumbnails(item);
                // The short delay yields between items so cards are queued gradually.
                await Task.Delay(5);
            }
            if (expiry == null)
            {
                // Written with ToShortDateString to match the DateTime.Parse in LoadVideos.
                var expiryDate = DateTime.Today.AddDays(3).ToShortDateString();
                Preferences.Set(_channelId + "_ExpiryDate", expiryDate);
            }
        }
        async Task AddChannelsPlaylistsToDataSource(string progressMsg)
        {
            var count = 0.0;
            progress.Title = string.IsNullOrWhiteSpace(progressMsg) ? "Checking for Dramas" : progressMsg;
            // Declared as null first so the lambda can unsubscribe itself; it then runs at most
            // once per call.
            EventHandler requestCompleted = null;
            requestCompleted = (ss, ee) =>
            {
                Playlist.RequestCompleted -= requestCompleted;
                progress.Title = "Processing Videos";
            };
            Playlist.RequestCompleted += requestCompleted;
            // Assignment replaces any earlier callback, so only the latest page receives counts.
            Playlist.ElementsProcessed = new Action<int>((c) =>
            {
                progress.Title = $"{c} Processed so for";
            });
            var playlists = await Playlist.GetPlaylistsAsync(_channelId);
            progress.Title = "Loading Now";
            foreach (var item in playlists)
            {
                var vid = new VideoInfo()
                {

                    Title = item.Title,
                    Thumbnail = item.ThumbnailUrl,
                    VideoId = item.PlaylistId,
                    Detail = item.CountLabel
                };
                _videosList.Add(vid);
                RenderVideoThumbnails(vid);
                await Task.Delay(5);
                count++;
                // count is a double so the division is not integer; 3 of 8 gives ceil(37.5) = 38.
                // An empty result skips the loop, so there is no division by zero.
                progress.PercentComplete = (int)Math.Ceiling((count * 100) / playlists.Count);
            }
        }
        void RenderVideoThumbnails(VideoInfo item)
        {
            // Views are created and added on the main thread because callers may run off it.
            Device.BeginInvokeOnMainThread(() =>
            {
                var frame = new Frame();
                var sLayout = new StackLayout();
                ImageView img = new ImageView();
                var fbutton = new ImageButton();
                // The favorite button and the frame tap both receive this item as their command
                // parameter.
                fbutton.Command = favCommand;
                fbutton.CommandParameter = item;
                Label titlLabel = new Label();
                Label detailLabel = new Label();
                TapGestureRecognizer tgr = new TapGestureRecognizer();
                tgr.Command = tapCommand;
                tgr.CommandParameter = item;
                frame.GestureRecognizers.Add(tgr);
                img.ImageUrl = item.Thumbnail;
                titlLabel.Text = item.Title;
                detailLabel.Text = "Videos : " + item.Detail;
                detailLabel.FontAttributes = FontAttributes.Bold;
                sLayout.Children.Add(img);
                sLayout.Children.Add(titlLabel);
                sLayout.Children.Add(detailLabel);
                sLayout.Children.Add(fbutton);
                frame.Content = sLayout;
                layoutContainer.Children.Add(frame);
            });
        }
    }
}
