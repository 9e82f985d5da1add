/*
 * Shows a tappable list of Channel items, loaded from a JSON string cached in preferences under
 * "Channels" or, when that key is absent, from the embedded resource LorviDor.TV.Channels.json,
 * which is then written back to the cache. The constructor wires the tap and search handlers,
 * creates a progress dialog and queues LoadChannels on the main thread. Loading fills Channels,
 * the list's source, and channelTitles, the lowercased titles given to SearchPage, updating the
 * progress percentage per item. When loading ends, the dialog is hidden and disposed, and an ad
 * request is made, as on every appearance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.LatestVersion.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YoutubeExplode;
using YoutubeExplode.Models;

namespace LorviDor.TV
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelsListMainPage : ContentPage
    {
        /// <summary>
        /// Bound as the list's ItemsSource, so each Add shows up in the list as loading proceeds.
        /// </summary>
        private ObservableCollection<Channel> Channels = new ObservableCollection<Channel>();
        private YoutubeClient client = new YoutubeClient();
        private List<String> channelList = new List<string>();

        IProgressDialog progress;
        /// <summary>
        /// Kept in the same order as Channels, lowercased. SearchPage receives this list reference.
        /// </summary>
        private List<String> channelTitles = new List<String>();

        public ChannelsListMainPage()
        {
            InitializeComponent();
            ChannelsInitList();

            videoListView.ItemTapped += VideoListView_ItemTapped;
            videoListView.ItemsSource = Channels;
            videoListView.IsRefreshing = false;

            // Shown only once LoadChannels runs; LoadChannels disposes it at the end, so it serves
            // a single load.
            progress = UserDialogs.Instance.Progress("Loading Channels Data", null, null, true, null);
            searchFAButton.Clicked += SearchFAButton_Clicked;
            // Queuing the load lets the constructor return before any data is read.
            Device.BeginInvokeOnMainThread(() => { LoadChannels(); });
        }

        private void ChannelsInitList()
        {
            channelList.Add("UCEeEQxm6qc_qaTE7qTV5aLQ");
            channelList.Add("UC4JCksJF76g_MdzPVBJoC3Q");
            channelList.Add("UCcK9bLfmTx2cuYkdsrsMoXQ");
            channelList.Add("UCqwpV8sprCEp67wNPP7wRZQ");
            channelList.Add("UCyFbHB68DazkUxdq2WvPDfQ");
            channelList.Add("UCe9JSDmyqNgA_l2BzGHq1Ug");
            channelList.Add("UC2m98kh188cg_9x248IZM9A");
            channelList.Add("UC_LdgZiGPqhvkOlSQR1H1cA");
            channelList.Add("UCVswAdjz8Ho0y24eVarY5wg");
            channelList.Add("UCU1r97baEf3JJI5fY6NtMpA");
            channelList.Add("UCdmkPG3FG48A27-PrD-lC8A");
            channelList.Add("UCDannGNXphlR3vLJ4JJfPkA");
            channelList.Add("UC3Rfzfpgej3L1J_73vgOy9Q");
            channelList.Add("UCatkw-24OJitQmOVKPhQk1g");
            channelList.Add("UCSIBksFY-1O_bf_GHl8LYGg");
            channelList.Add("UCMfwlaPLGMn44BKvHv15yzA");
        }

        private void SearchFAButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SearchPage(channelTitles));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                // Guards against adView not being available when the page appears.
                if (adView != null)
                {
                    adView.LoadAdsRequest?.Invoke();
                }
            });
        }

        private void VideoListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items come from Channels, so the cast holds for taps on this list.
            var channel = (Channel)e.Item;
            Navigation.PushAsync(new ChannelPlaylistsMainPage(channel.Id, channel.Title));
        }

        private async void LoadChannels()
        {
            progress.Show();
            // A missing "Channels" key marks the first run, before anything has been cached.
            if (Preferences.Get("Channels", null) == null)
            {
                progress.Title = "Initializing Channels Data\nfor the first time";
                await LoadResource();
            }
            else
            {
                var channels = JsonConvert.DeserializeObject<ObservableCollection<Channel>>(Preferences.Get("Channels", null));
                int i = 0;
                int count = channels.Count;
                foreach (var channel in channels)
                {
                    Channels.Add(channel);
                    channelTitles.Add(channel.Title.ToLower());
                    i++;
                    // The multiplication happens before the division and rounding goes up, so with
                    // 16 items the 3rd gives 300 / 16 = 18.75, shown as 19, and the last gives
                    // 100. An empty collection never enters the loop, so there is no division by
                    // zero.
                    double percent = (double)(i * 100) / count;
                    progress.PercentComplete = (int)Math.Ceiling(percent);
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                adView.LoadAdsRequest?.Invoke();
            });
            progress.Hide();
            progress.Dispose();
        }

        private async Task LoadResource()
        {
            // Rechecking the key means the method adds nothing if the cache already exists.
            if (Preferences.Get("Channels", null) == null)
            {
                var assembly = typeof(ChannelsListMainPage).GetTypeInfo().Assembly;
                // GetManifestResourceStream returns null for an unknown name, and the StreamReader
                // constructor then throws, so the name must match the embedded resource.
                using var stream = new StreamReader(assembly.GetManifestResourceStream("LorviDor.TV.Channels.json"));
                var json = stream.ReadToEnd();
                var channels = JsonConvert.DeserializeObject<ObservableCollection<Channel>>(json);
                int i = 0;
                foreach (var channel in channels)
                {
                    Channels.Add(channel);
                    channelTitles.Add(channel.Title.ToLower());
                    i++;
                    double percent = (double)(i * 100) / channels.Count;
                    progress.PercentComplete = (int)Math.Ceiling(percent);
                }
                // Caching the whole collection sends later launches down the preference branch in
                // LoadChannels.
                Preferences.Set("Channels", JsonConvert.SerializeObject(Channels));
            }
            // All work above is synchronous; awaiting a completed task only keeps the method
            // awaitable.
            await Task.CompletedTask;
        }
    }
}
