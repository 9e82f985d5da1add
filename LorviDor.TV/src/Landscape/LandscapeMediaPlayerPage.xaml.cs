/*
 * Plays a list of videos on one page that shows the current video, a tappable list of the videos
 * and ad views that switch on and off. The constructor wires the player, timer and list events,
 * shows an interstitial, lays out the page for the current orientation and calls Init. Init opens
 * a progress dialog, fetches stream URLs on a background task and starts playback on the main
 * thread. _videoId and _currentIndex decide what Init loads: a tap or a finished video updates
 * them and calls Init again, and finishing the last video pops the page.
 */
using Acr.UserDialogs;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Youtube.ChannelPlaylists;

namespace LorviDor.TV.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandscapeMediaPlayerPage : ContentPage
    {
        /// <summary>
        /// Replaced on every Init call, so the Playing and state-change handlers always act on the
        /// dialog for the video being loaded.
        /// </summary>
        IProgressDialog progress;
        /// <summary>
        /// Tracks whether adView is shown; Timer_Elapsed flips it and chooses the next interval
        /// from it.
        /// </summary>
        public bool isDisplayed;
        IFacebookAdInterstitial intAd;
        /// <summary>
        /// Position of the playing video in _videosList; it stays 0 when the starting id is not in
        /// the list.
        /// </summary>
        int _currentIndex;
        IUserDialogs instance = UserDialogs.Instance;
        string _videoId = "";
        /// <summary>
        /// In milliseconds, the unit System.Timers.Timer.Interval uses.
        /// </summary>
        public readonly int MINUTE = 60000;
        System.Timers.Timer timer = new System.Timers.Timer();
        List<VideoInfo> _videosList = new List<VideoInfo>();

        public LandscapeMediaPlayerPage(string videoId, List<VideoInfo> videos)
        {
            InitializeComponent();

            _videosList = videos;

            timer.Elapsed += Timer_Elapsed;

            videoPlayer.Playing += VideoPlayer_Playing;
            videoPlayer.PlayerStateChanged += VideoPlayer_PlayerStateChanged;
            videoPlayer.Completed += VideoPlayer_Completed;

            videoPlayer.TimeElapsed += VideoPlayer_TimeElapsed;
            // Only the first TimeElapsed uses this interval; the handler then sets a new one on
            // each call.
            videoPlayer.TimeElapsedInterval = 60;


            _videoId = videoId;
            intAd = DependencyService.Get<IFacebookAdInterstitial>();
            intAd.ShowAd();
            ApplyFullScreenLayout();
            Init();
            listView.ItemsSource = _videosList;
            listView.ItemTapped += ListView_ItemTapped;
            // If videoId is not in the list, selectedVideo is null, so the list gets no selection
            // and playback still starts from _videoId.
            var selectedVideo = _videosList.Where(v => v.VideoId == videoId).FirstOrDefault();
            if (selectedVideo != null)
                _currentIndex = _videosList.IndexOf(selectedVideo);
            listView.SelectedItem = selectedVideo;
            listView.ScrollTo(selectedVideo, ScrollToPosition.MakeVisible, false);
        }



        private void VideoPlayer_TimeElapsed(object sender, VideoPlayerEventArgs e)
        {
            // In landscape the ad banner alternates: shown with a 50 interval, then hidden with a
            // 240 interval. In portrait it is always shown again and reloaded with a 60 interval.
            if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (adsContainer.IsVisible)
                    {
                        facebookAdView.IsVisible = false;
                        adsContainer.IsVisible = false;
                        videoPlayer.TimeElapsedInterval = 240;
                    }
                    else
                    {
                        adsContainer.IsVisible = true;
                        facebookAdView.IsVisible = true;
                        facebookAdView.LoadAdsRequest?.Invoke();
                        videoPlayer.TimeElapsedInterval = 50;
                    }

                });
            }
            else
            {
                adsContainer.IsVisible = true;
                facebookAdView.IsVisible = true;
                facebookAdView.LoadAdsRequest?.Invoke();
                videoPlayer.TimeElapsedInterval = 60;
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var video = (VideoInfo)e.Item;
            _videoId = video.VideoId;
            // Keeps the index in step with the tapped row so that VideoPlayer_Completed moves on
            // from this video.
            this._currentIndex = e.ItemIndex;
            listView.ScrollTo(video, ScrollToPosition.MakeVisible, false);
            Init();
            intAd?.ShowAd();
        }

        private void VideoPlayer_Completed(object sender, VideoPlayerEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                intAd.ShowAd();
            });
            // With three videos, finishing index 2 makes it 3, which equals Count, so the page
            // closes instead of reading past the end.
            _currentIndex++;

            if (_currentIndex >= _videosList.Count)
            {
                Navigation.PopAsync();
            }
            else
            {
                _videoId = _videosList[_currentIndex].VideoId;
                // Looks the video up by id, so if ids repeat, the first matching row is selected
                // even when the index points at a later one.
                var video = _videosList.Where(v => v.VideoId == _videoId).FirstOrDefault();
                listView.SelectedItem = video;
                listView.ScrollTo(video, ScrollToPosition.MakeVisible, false);
                Init();
            }
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped before each switch, so it cannot fire again while the main
            // thread is still applying the change. The banner then stays hidden for two minutes
            // and shown for one.
            if (this.isDisplayed)
            {
                this.timer.Stop();
                Device.BeginInvokeOnMainThread(() =>
                {
                    adView.IsVisible = false;
                    this.timer.Interval = MINUTE * 2;
                    this.timer.Start();
                });
                this.isDisplayed = false;
            }
            else
            {
                this.timer.Stop();
                Device.BeginInvokeOnMainThread(() =>
                {
                    adView.IsVisible = true;
                    this.timer.Interval = MINUTE;
                    this.timer.Start();
                    this.isDisplayed = true;
                });
            }
        }



        void ApplyFullScreenLayout()
        {
            // Landscape hides stackLayout so the player gets most of the page; portrait shows it
            // again, and both branches keep the ad container visible.
            if (Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
            {
                AbsoluteLayout.SetLayoutBounds(videoPlayer, new Rectangle(0, 0, 0.98, 0.98));
                AbsoluteLayout.SetLayoutBounds(adsContainer, new Rectangle(0, 0, 1, 0.12));
                stackLayout.IsVisible = false;
                adsContainer.IsVisible = true;
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(videoPlayer, new Rectangle(0, 0, 1, 0.44));
                AbsoluteLayout.SetLayoutBounds(adsContainer, new Rectangle(0, 0.52, 1, 0.12));
                stackLayout.IsVisible = true;
                adsContainer.IsVisible = true;
            }
        }

        private void ButtonOpenInYoutube_Clicked(object sender, EventArgs e)
        {
            // Pops this page before pushing the YouTube page, so the new page replaces this one
            // rather than stacking on top of it.
            Navigation.PopAsync();
            Navigation.PushAsync(new LandscapeYTPlayerPage(_videoId));
        }

        void Init()
        {
            adsContainer.IsVisible = true;
            facebookAdView.IsVisible = true;
            ProgressDialogConfig config = new ProgressDialogConfig();

            config.MaskType = MaskType.Clear;
            config.Title = "Contacting...";
            // Cancel leaves the page; the background task then finds the page missing from the
            // navigation stack and does not start playback.
            config.SetCancel("\n\nCancel", () =>
            {
                Navigation.PopAsync();
            });
            progress = instance.Progress(config);

            Task.Run(async () =>
            {
                var streams = await Playlist.GetVideoUrl(_videoId);
                // Takes the first stream of 360 or lower, in the order the streams were returned;
                // a null or empty result leads to the alert below.
                var stream = streams?.Where(v => v.Resolution <= 360).FirstOrDefault();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The page may have been popped while the URL was being fetched, by Cancel or
                    // by going back.
                    if (!Navigation.NavigationStack.Contains(this))
                        return;
                    if (stream != null)
                    {
                        facebookAdView.LoadAdsRequest?.Invoke();
                        this.videoPlayer.Source = Octane.Xamarin.Forms.VideoPlayer.VideoSource.FromUri(stream.Url);
                        this.videoPlayer.Play();
                    }
                    else
                    {
                        // On success the dialog stays open until the Playing event hides it.
                        progress.Hide();
                        DisplayAlert("Video", "Sorry! no video in low format", "OK");
                    }
                });
            });

        }

        private void VideoPlayer_PlayerStateChanged(object sender, Octane.Xamarin.Forms.VideoPlayer.Events.VideoPlayerStateChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (e.CurrentState == Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Initialized)
                {
                    // Changes the dialog text once the player has a source and is preparing it.
                    this.progress.Title = "Loading Video...";
                }

            });
        }

        private void VideoPlayer_Playing(object sender, VideoPlayerEventArgs e)
        {
            progress.Hide();

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Runs again on each size change, such as a rotation, so the layout follows the new
            // orientation.
            ApplyFullScreenLayout();
        }


    }
}
