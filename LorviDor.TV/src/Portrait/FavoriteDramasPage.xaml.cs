/*
 * Shows the favorites kept as a JSON list of VideoInfo under the "FavPlaylists" preference,
 * reloading them into an observable list each time the page appears. Every loaded item gets the
 * page's shared remove command, which rewrites the stored list, drops a preference keyed by the
 * item's id and removes the row. Tapping a row opens the landscape playlist page for that video
 * and channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using LorviDor.TV.Landscape;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace LorviDor.TV.Portrait
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteDramasPage : ContentPage
    {
        public FavoriteDramasPage()
        {
            InitializeComponent();

            var config = new ProgressDialogConfig
            {
                Title = "Deleting...",
                MaskType = MaskType.None,
                OnCancel = () => { },
                CancelText = $"\n\n  Cancel "
            };
            // With AutoShow off, the progress dialog stays hidden until something shows it.
            config.AutoShow = false;
            progress = user.Progress(config);

            // This command is created in the constructor, before OnAppearing runs the first load,
            // so items never get a null command.
            removeCommand = new Command<string>((id) =>
            {
                var video = this.datasource.Where(f => f.VideoId == id).FirstOrDefault();

                string getData = Preferences.Get("FavPlaylists", null);
                if (getData != null)
                {
                    //Alredy saved
                    var savedPlaylists = JsonConvert.DeserializeObject<List<VideoInfo>>(getData);
                    // FirstOrDefault gives null when no stored entry has this id, so Remove
                    // returns false and the alert is shown.
                    if (savedPlaylists.Remove(savedPlaylists.Where(f => f.VideoId == id).FirstOrDefault()))
                    {
                        string updatedPlayList = JsonConvert.SerializeObject(savedPlaylists);

                        Preferences.Set("FavPlaylists", updatedPlayList);

                        if (Preferences.ContainsKey(id)) Preferences.Remove(id);

                        // The row leaves the list only after the stored JSON has been saved.
                        this.datasource.Remove(video);
                    }
                    else
                    {
                        DisplayAlert("Status", "Unable to remove, due unexpected reason", "OK");
                    }
                }
            });

            videoListView.ItemTapped += VideoListView_ItemTapped;
            videoListView.ItemsSource = datasource;
        }
        Command removeCommand;
        IProgressDialog progress;

        void VideoListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            VideoInfo info = e.Item as VideoInfo;
            Navigation.PushAsync(new LandscapeVideosPlaylistPage(info.VideoId, info.ChannelTitle));
        }

        ObservableCollection<VideoInfo> datasource = new ObservableCollection<VideoInfo>();

        IUserDialogs user = UserDialogs.Instance;

        int loads;

        async void LoadFavoritePlaylists()
        {
            // Each call takes a new generation number. Task.Delay lets a second load start
            // mid-loop; for example, if a load is on item 3 when another begins, loads becomes 2
            // and the older loop returns, so their items don't mix.
            int load = ++loads;
            this.datasource.Clear();
            string getData = Preferences.Get("FavPlaylists", null);
            if (getData != null)
            {
                List<VideoInfo> favplaylists = JsonConvert.DeserializeObject<List<VideoInfo>>(getData);
                foreach (var item in favplaylists)
                {
                    if (load != loads)
                        return;
                    item.RemoveCommand = this.removeCommand;
                    this.datasource.Add(item);
                    await Task.Delay(10);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LoadFavoritePlaylists();

            // The ad request runs only if both the view and its delegate exist.
            this.facebookAdView?.LoadAdsRequest?.Invoke();
        }
    }
}
