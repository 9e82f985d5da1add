/*
 * Shows the user's saved channels as tappable frames, read from a JSON list stored under the
 * "ChannelsData" preference. It also builds a shared, lowercase list of channel titles that the
 * search page uses. The constructor wires two commands into every rendered frame: a tap opens the
 * channel's playlist page, and the delete button rewrites the stored JSON and rebuilds the list. A
 * background task fills the search titles from an embedded Channels.json resource plus a fixed set
 * of names. After 1.5 seconds it returns to the main thread to show the first-launch notice and
 * either offer to add channels or load the saved ones. OnAppearing reloads the list whenever the
 * static IsDataSourceModified flag has been set.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using LorviDor.TV.Landscape;
using Plugin.LatestVersion;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YoutubeExplode;
using YoutubeExplode.Models;


namespace LorviDor.TV.Portrait
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        #region Variables

        /// <summary>
        /// RenderChannelFrame attaches both commands to every frame. tapCommand navigates to the
        /// playlist page, and buttonRemove deletes the channel and rebuilds the list.
        /// </summary>
        private ICommand tapCommand, buttonRemove;

        /// <summary>
        /// This list is static and holds lowercase titles handed to SearchPage. LoadChannels and
        /// LoadResourceForSearch add to it, and both check Contains before adding stored or
        /// embedded titles.
        /// </summary>
        public static List<string> channelTitles = new List<string>();

        /// <summary>
        /// OnAppearing checks this flag. When it is true, it is reset to false and
        /// LoadChannels(true) runs, so setting it before this page reappears triggers a full
        /// redraw.
        /// </summary>
        public static bool IsDataSourceModified = false;

        private List<string> channelList = new List<string>();

        /// <summary>
        /// This is the in-memory set of displayed channels. LoadChannels adds only channels for
        /// which Contains is false, and the delete command finds entries by Id.
        /// </summary>
        private ObservableCollection<Channel> Channels = new ObservableCollection<Channel>();

        private YoutubeClient client = new YoutubeClient();

        /// <summary>
        /// A single progress dialog is shared by the delete command and LoadChannels.
        /// AskUserToAddChannel hides it before any prompts.
        /// </summary>
        private IProgressDialog progress;

        #endregion

        #region Constructor

        public MainPage()
        {
            InitializeComponent();
            ChannelsInitList();
            progress = UserDialogs.Instance.Progress("Loading Channels Data");
            searchFAButton.Clicked += SearchFAButton_Clicked;
            addChannelButton.Clicked += AddChannelButton_Clicked;
            // Deleting drops the channel (matched by Id) from the stored JSON and from Channels.
            // It then writes the JSON back and removes any preference keyed by the channel's Id.
            // Finally it clears the container and reloads from storage.
            buttonRemove = new Command<Channel>((channel) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                 {
                     progress.Title = "Deleting...";
                     progress.Show();
                     // The stored JSON is re-read here instead of serializing Channels, so the
                     // list written back is exactly the stored one minus this Id.
                     var tempDeserializedObj = JsonConvert.DeserializeObject<ObservableCollection<Channel>>(Preferences.Get("ChannelsData", null));
                     Channel obj = null;
                     foreach (var item in tempDeserializedObj)
                     {
                         if (item.Id == channel.Id)
                         {
                             obj = item;
                             break;
                         }
                     }
                     if (obj != null)
                     {
                         tempDeserializedObj.Remove(obj);
                     }
                     foreach (var item in Channels)
                     {
                         if (item.Id == channel.Id)
                         {
                             obj = item;
                             break;
                         }
                     }
                     if (obj != null)
                     {
                         Channels.Remove(obj);
                     }
                     var serializedChannel = JsonConvert.SerializeObject(tempDeserializedObj);
                     Preferences.Set("ChannelsData", serializedChannel);
                     // The ?? "" keeps the key lookup from receiving a null Id.
                     if (Preferences.ContainsKey(channel.Id ?? ""))
                     {
                         Preferences.Remove(channel.Id ?? "");
                     }
                     progress.Hide();
                     // Clearing here, followed by LoadChannels(true), redraws the frames from the
                     // updated storage rather than appending to the old ones.
                     layoutContainer.Children.Clear();
                     LoadChannels(true);
                 });
            });
            tapCommand = new Command<Channel>(TapFrame_Command);
            // Load Ads
            HelperMethods.CheckAds(adView, facebookAdView, true, false);
            // Async load channels remaining
            Task.Run(async () =>
            {
                LoadResourceForSearch();
                await Task.Delay(1500);
                // Ask to add channel
                Device.BeginInvokeOnMainThread(() =>
                {
                    AskUserToAddChannel();
                });
            });
        }

        #endregion

        #region Events

        private void AddChannelButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new LandscapeAddChannelsPage());
        }

        #endregion

        #region Methods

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
            // SearchPage is given the static title list that the loaders fill.
            Navigation.PushAsync(new SearchPage(channelTitles));
        }

        /// <summary>
        /// The steps run in this order: hide the progress dialog, show the one-time notice, then
        /// either prompt to add channels or load the stored ones, then check for an app update.
        /// </summary>
        private async void AskUserToAddChannel()
        {
            progress.Hide();
            // Only the key's presence is checked. A stored empty list still counts as existing and
            // goes to LoadChannels.
            bool exists = Preferences.ContainsKey("ChannelsData");
            if (!Preferences.ContainsKey("FirstLaunch"))
            {
                await DisplayAlert("Attention!", "We are giving you this application to search and arrange your favorite LorviDor channels. We are using youtube API to do the search for you. We don't own/claim/host what video you search and what video you watch.The Application let you help to arrange and facilitate in organize your favorite dramas. Hope you enjoy this application\n\nThank You\n\ncontact@appmaker.example", "OK");
                // Only the key's presence is tested on later launches, so any stored value
                // suppresses the notice.
                Preferences.Set("FirstLaunch", "No");
            }
            if (!exists)
            {
                bool answer = await DisplayAlert("Add Channels", "You don't have any channel in your list\nDo you want to Search and Add your favorite Channels Now?", "Yes", "No");
                if (answer)
                {
                    // The push is not awaited, so the update check below runs while the
                    // add-channels page opens.
                    Navigation.PushAsync(new LandscapeAddChannelsPage());
                }
            }
            else
            {
                LoadChannels(false);
            }
            // Any exception from the version check or from opening the store is caught and
            // ignored, and the page carries on.
            try
            {
                if (!await CrossLatestVersion.Current.IsUsingLatestVersion())
                {
                    bool answerNewUpdate = await DisplayAlert("App Update!", "Latest version of this application is now available, Please update", "Update", "Cancel");
                    if (answerNewUpdate)
                    {
                        await CrossLatestVersion.Current.OpenAppInStore();
                        // After the store opens, the current process is ended so the installed
                        // version does not keep running.
                        Process.GetCurrentProcess().Kill();
                    }
                }
            }
            catch (Exception) { }
        }

        private void TapFrame_Command(Channel channel)
        {
            Navigation.PushAsync(new LandscapePlaylistPage(channel.Id, channel.Title));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The reload is queued on the main thread because LoadChannels touches the layout and
            // the progress dialog.
            Device.BeginInvokeOnMainThread(() =>
             {
                 if (IsDataSourceModified)
                 {
                     IsDataSourceModified = false;
                     LoadChannels(true);
                 }
             });
            // Load Ads
            HelperMethods.CheckAds(adView, facebookAdView, true, true);
        }

        /// <summary>
        /// With isDelay set, the container is cleared and the method waits one second before
        /// redrawing. Each stored channel is added to Channels if absent, drawn, and has its
        /// lowercase title recorded. Progress is ceiling(count*100/total); with 3 channels it reads
        /// 34, 67, then 100. An empty stored list skips the loop, so there is no division by zero.
        /// </summary>
        private async void LoadChannels(bool isDelay = false)
        {
            progress.Title = "Loading";
            progress.Show();
            if (isDelay)
            {
                layoutContainer.Children.Clear();
                await Task.Delay(1000);
            }
            if (Preferences.Get("ChannelsData", null) != null)
            {
                // only read from local
                var tempChannel = JsonConvert.DeserializeObject<ObservableCollection<Channel>>(Preferences.Get("ChannelsData", null));
                int count = 0;
                int total = tempChannel.Count;
                foreach (var channel in tempChannel)
                {
                    if (!Channels.Contains(channel))
                    {
                        Channels.Add(channel);
                    }
                    RenderChannelFrame(channel);
                    // Titles are lowercased for case-insensitive matching. A null Title would make
                    // ToLower throw.
                    if (!channelTitles.Contains(channel.Title.ToLower()))
                    {
                        channelTitles.Add(channel.Title.ToLower());
                    }
                    count++;
                    // This short await yields between channels so the dialog's percentage can
                    // update.
                    await Task.Delay(10);
                    double percentComp = Convert.ToDouble(count * 100) / Convert.ToDouble(total);
                    progress.PercentComplete = Convert.ToInt32(Math.Ceiling(percentComp));
                }
            }
            progress.Hide();
            progress.Dispose();
        }

        /// <summary>
        /// The embedded Channels.json is read and every entry is added to Channels and to
        /// channelTitles without duplicate checks. Progress is computed as in LoadChannels, with
        /// the resource's count as the total.
        /// </summary>
        private async Task LoadResource()
        {
            var assembly = typeof(ChannelsListMainPage).GetTypeInfo().Assembly;
            // If no resource has this name, the stream is null and the StreamReader constructor
            // throws ArgumentNullException.
            Stream stream = assembly.GetManifestResourceStream("LorviDor.TV.Channels.json");
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            var channels = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Channel>>(text);
            int count = 0;
            foreach (Channel item in channels)
            {
                Channels.Add(item);
                RenderChannelFrame(item);
                channelTitles.Add(item.Title.ToLower());
                count++;
                double percentComp = Convert.ToDouble(count * 100) / Convert.ToDouble(channels.Count);
                progress.PercentComplete = Convert.ToInt32(Math.Ceiling(percentComp));
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Despite being async, this contains no real await, so it runs to completion on the
        /// calling thread before the constructor's task begins its delay.
        /// </summary>
        private async void LoadResourceForSearch()
        {
            var assembly = typeof(ChannelsListMainPage).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream("LorviDor.TV.Channels.json");
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            var channels = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Channel>>(text);
            foreach (Channel item in channels)
            {
                if (!channelTitles.Contains(item.Title.ToLower()))
                {
                    channelTitles.Add(item.Title.ToLower());
                }
            }
            // These fixed names are appended without the Contains check used above, so a name
            // already loaded from the resource appears twice.
            channelTitles.Add("SET India".ToLower());
            channelTitles.Add("Zee TV".ToLower());
            channelTitles.Add("Top LorviDor".ToLower());
            channelTitles.Add("BOL Network".ToLower());
            channelTitles.Add("ATV".ToLower());
            channelTitles.Add("BOL Entertainment".ToLower());
            channelTitles.Add("LTN FAMILY".ToLower());
            channelTitles.Add("Colors TV".ToLower());
            channelTitles.Add("Best LorviDor".ToLower());
            channelTitles.Add("HUM Dramas".ToLower());
            channelTitles.Add("Dramas Central".ToLower());
            channelTitles.Add("HUM TV Dramas".ToLower());
            await Task.CompletedTask;
        }

        /// <summary>
        /// Drawing is queued on the main thread because LoadChannels calls this after awaits that
        /// may resume elsewhere. Each frame stacks logo, title and delete button, and taps on the
        /// frame run tapCommand.
        /// </summary>
        private void RenderChannelFrame(Channel item)
        {
            Device.BeginInvokeOnMainThread(() =>
             {
                 Frame frame = new Frame();
                 StackLayout stackLayout = new StackLayout()
                 {
                     VerticalOptions = LayoutOptions.FillAndExpand,
                     HorizontalOptions = LayoutOptions.FillAndExpand
                 };
                 ImageView imageView = new ImageView();
                 ImageButton deleteButton = new ImageButton()
                 {
                     Source = "delete_icon.png",
                     HorizontalOptions = LayoutOptions.EndAndExpand,
                     HeightRequest = 32,
                     WidthRequest = 32
                 };
                 Label titleLabel = new Label();
                 TapGestureRecognizer tap = new TapGestureRecognizer();
                 tap.Command = tapCommand;
                 // Each gesture and button carries its own Channel as CommandParameter, which is
                 // how the shared commands know which channel to open or delete.
                 tap.CommandParameter = item;
                 deleteButton.Command = buttonRemove;
                 deleteButton.CommandParameter = item;
                 frame.GestureRecognizers.Add(tap);
                 imageView.ImageUrl = item.LogoUrl;
                 imageView.EnableCache = true;
                 titleLabel.Text = item.Title;
                 titleLabel.VerticalOptions = LayoutOptions.StartAndExpand;
                 titleLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                 deleteButton.VerticalOptions = LayoutOptions.End;
                 stackLayout.Children.Add(imageView);
                 stackLayout.Children.Add(titleLabel);
                 stackLayout.Children.Add(deleteButton);
                 frame.Content = stackLayout;
                 layoutContainer.Children.Add(frame);
             });
        }

        #endregion
    }
}
