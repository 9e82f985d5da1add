/*
 * Shows one YouTube playlist as a column of tappable tiles, fetched with YoutubeExplode and
 * limited to the 36 newest uploads. The constructor sets up the HttpClient, the shared tap command
 * and a cancellable progress dialog, then queues LoadYoutubeData on the main thread.
 * LoadYoutubeData checks connectivity and awaits AddVideosToDataSource, which fetches the playlist
 * and passes the sorted videos to AddDataToSource. AddDataToSource appends each video to
 * _videosSource, draws its tile and advances the progress percentage. Tapping a tile offers a
 * choice of player and pushes that page; the media player page also receives a copy of every
 * loaded video.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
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

namespace LorviDor.TV.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandscapeVideosPlaylistPage : ContentPage
    {
        private string _playlistId = "";
        private HttpClient http;
        /// <summary>
        /// Holds every VideoInfo in the order its tile was drawn, so the list passed to the media
        /// player matches what is on screen.
        /// </summary>
        private ObservableCollection<VideoInfo> _videosSource = new ObservableCollection<VideoInfo>();
        private Command tapCommand;
        private string _channelTitle = "";
        IUserDialogs dlg = UserDialogs.Instance;
        IProgressDialog progress;
        private Playlist playlist;

        public LandscapeVideosPlaylistPage(string plist, string channelTitle)
        {
            InitializeComponent();

            DependencyService.Get<IFacebookAdInterstitial>().ShowAd();

            http = new HttpClient();

            _playlistId = plist;
            searchFAButton.Clicked += SearchFAButton_Clicked;
            _channelTitle = channelTitle;
            // One command serves all tiles; each tile's CommandParameter carries its own
            // VideoInfo, so the handler receives the tapped item.
            tapCommand = new Command<VideoInfo>(TapFrame_Command);

            ProgressDialogConfig progressDialogConfig = new ProgressDialogConfig();

            // Cancelling the dialog during loading pops this page instead of leaving an empty list
            // behind.
            progressDialogConfig.SetCancel("\n\nCancel", () =>
            {
                Navigation.PopAsync();
            });

            progressDialogConfig.MaskType = MaskType.Clear;
            progress = UserDialogs.Instance.Progress(progressDialogConfig);
            progress.Title = "Preparing Data...";


            // A constructor cannot await, so loading is queued to run after construction and
            // continues asynchronously.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadYoutubeData();
            });
        }

        private async void TapFrame_Command(VideoInfo video)
        {
            AskForPlayerSelection(video);
        }

        async void AskForPlayerSelection(VideoInfo video)
        {
            // The list is copied before awaiting the action sheet, so the player page gets the
            // videos as they stood at tap time.
            var vdInfo = _videosSource.ToList();
            string result = await DisplayActionSheet(
                   "Play With?",
                   null, null, "Mobile Player - Default (Fast)", "Youtube App Player");

            // A null result means the sheet closed without a choice, so nothing is pushed.
            if (result != null)
            {
                // Options are matched by the first word of their button labels, so a renamed label
                // must keep that prefix to work.
                if (result.StartsWith("Youtube"))
                {
                    Navigation.PushAsync(new LandscapeYTPlayerPage(video.VideoId));
                }
                else if (result.StartsWith("Mobile"))
                {
                    Navigation.PushAsync(new LandscapeMediaPlayerPage(video.VideoId, vdInfo));
                }
            }
        }

        private void SearchFAButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SearchPage(_channelTitle));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(() =>
            {
                HelperMethods.CheckAds(adView, facebookAdView, true, true);
            });
        }

        public async void LoadYoutubeData()
        {
            HelperMethods.CheckAds(adView, facebookAdView, true, false);

            progress.Show();
            // With no internet access the user is alerted and the page pops without any request
            // being made.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    await AddVideosToDataSource();
                    progress.Hide();
                }
                catch (TimeoutException)
                {
                    progress.Hide();
                    await DisplayAlert("Connection Speed Error!", "Please check your internet connection speed, Request Time out, Try again in few minutes", "OK");
                    Navigation.PopAsync(true);
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Connection Error!", "Sorry! something went wrong\n" + ex.Message, "OK");
                    Navigation.PopAsync();
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "Sorry! you are not connected to internet", "OK");
                Navigation.PopAsync();
            }
            
            // Runs after every branch, so the dialog also closes on the paths whose own blocks did
            // not hide it.
            progress.Hide();
        }

        /// <summary>
        /// Reads a JSON array stored in Preferences under the playlist id and replays it through
        /// the same add-and-render steps as the network path.
        /// </summary>
        private async Task LoadDataFromCache()
        {
            progress.Title = "Loading From Cache";
            string preValue = Preferences.Get($"{_playlistId}", null);

            var videos = JsonConvert.DeserializeObject<ObservableCollection<VideoInfo>>(preValue);

            foreach (var item in videos)
            {
                _videosSource.Add(item);
                RenderVideoThumbnails(item);
                await Task.Delay(5);
            }
        }

        private async Task AddVideosToDataSource()
        {
            try
            {
                http.Timeout = TimeSpan.FromSeconds(80);
                var client = new YoutubeClient(http);
                playlist = await client.GetPlaylistAsync(_playlistId);

                double count = 0;
                progress.Title = "Loading Now...";
                // Sorts on the date part only, newest first, so videos from the same day keep no
                // defined order; with 50 videos, Take(36) keeps the 36 newest.
                var items = playlist.Videos.OrderByDescending(v => v.UploadDate.Date);

                // Count starts at zero, and the returned value equals the number of videos added.
                count = await AddDataToSource(count, items.Take(36));

            }
            catch (Exception e)
            {
                // Failures from the fetch or the rendering are shown and handled here with a pop,
                // so they do not reach LoadYoutubeData's catch blocks.
                await DisplayAlert("Connection Error", "Please check your internet connection speed\n" + e.Message, "OK");
                Navigation.PopAsync(true);
            }
        }

        private async Task<double> AddDataToSource(double count, IEnumerable<Video> videos)
        {
            // The total is taken first for the percentage: with 36 videos, the 9th item sets 9 *
            // 100 / 36 = 25 percent.
            int total = videos.Count();
            foreach (var video in videos)
            {
                count += 1;
                var dt = video.UploadDate.ToString("MMM-dd-yyyy") ?? "";
                // Duration uses the hours component, so 90.5 minutes formats as 01:30:30, and a
                // span of 24 hours or more loses its days.
                var viddata = new VideoInfo()
                {
                    Thumbnail = video.Thumbnails.LowResUrl,
                    Detail = dt,
                    Title = video.Title,
                    VideoId = video.Id,
                    Duration = TimeSpan.FromMinutes(video.Duration.TotalMinutes).ToString("hh\\:mm\\:ss")
                };
                _videosSource.Add(viddata);
                RenderVideoThumbnails(viddata);
                // The short delay yields between items so that queued tiles and the progress bar
                // can refresh while the loop runs.
                await Task.Delay(5);
                progress.PercentComplete = (int)((count * 100) / total);
            }

            return count;
        }

        private void RenderVideoThumbnails(VideoInfo item)
        {
            // Tiles are built on the main thread because they are added to layoutContainer, which
            // is part of the visible page.
            Device.BeginInvokeOnMainThread(() =>
            {
                Frame frame = new Frame();

                StackLayout stackLayout = new StackLayout();
                ImageView image = new ImageView { WidthRequest = 64, HeightRequest = 64, VerticalOptions = LayoutOptions.StartAndExpand, Aspect = Aspect.Fill };
                Label titleLabel = new Label();
                Label dateLabel = new Label();

                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Command = tapCommand;
                tap.CommandParameter = item;
                frame.GestureRecognizers.Add(tap);

                image.ImageUrl = item.Thumbnail;
                titleLabel.Text = item.Title;
                dateLabel.Text = item.Detail;

                stackLayout.Children.Add(image);
                stackLayout.Children.Add(titleLabel);
                stackLayout.Children.Add(dateLabel);

                frame.Content = stackLayout;

                layoutContainer.Children.Add(frame);
            });
        }
    }
}
