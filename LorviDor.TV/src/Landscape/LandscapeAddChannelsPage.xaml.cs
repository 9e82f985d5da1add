/*
 * Lets the user find YouTube channels and add them to the list kept in Preferences under
 * "ChannelsData". A channel can be added in two ways. The popular-channels button reads a bundled
 * JSON list, offers in an action sheet only the titles whose Id is not already cached, and fetches
 * the chosen channel with YoutubeClient. The search bar fills datasource from
 * HelperMethods.SearchChannels and gives each result two commands; the add command runs
 * SaveToCache. Every slow step uses the one progress dialog built in the constructor, a successful
 * add sets Portrait.MainPage.IsDataSourceModified, and ad loads are requested through the
 * facebookAdView delegate along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using YoutubeExplode;
using YoutubeExplode.Models;
using System.IO;
using System.Reflection;
using Acr.UserDialogs;


namespace LorviDor.TV.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandscapeAddChannelsPage : ContentPage
    {
        /// <summary>
        /// Bound to searchResultList in the constructor, so adding or removing items here updates
        /// the list on screen; the search handler fills it and SaveToCache removes from it.
        /// </summary>
        public ObservableCollection<ChannelInfo> datasource = new ObservableCollection<ChannelInfo>();
        YoutubeClient client = new YoutubeClient();
        IUserDialogs dlg = UserDialogs.Instance; 
        Command<string> buttonCommand;
        Command<ChannelInfo> buttonAddCommand;
        /// <summary>
        /// One dialog shared by both add paths; it is created with AutoShow false, so it starts
        /// hidden and each handler sets its Title and calls Show itself.
        /// </summary>
        IProgressDialog progress;
        readonly string[] keywords = { "song", "movie", "sex", "nude", "nudity", "hot" };
        public LandscapeAddChannelsPage()
        {
            InitializeComponent();
            searchResultList.ItemsSource = datasource;
            var c = new ProgressDialogConfig();
            c.AutoShow = false;
            c.MaskType = MaskType.Black;
            progress = dlg.Progress(c);
            btnPopularChannels.Clicked += BtnPopularChannels_Clicked;
            // Requests an interstitial ad from whatever implementation the platform registered
            // with DependencyService, each time the page is constructed.
            DependencyService.Get<IFacebookAdInterstitial>().ShowAd();
            // Becomes each search result's ButtonCommand and opens the url string it is given with
            // the device's handler.
            buttonCommand = new Command<string>((url) =>
            {
                Device.OpenUri(new Uri(url));
            });
            // Becomes each result's ButtonAdd, so tapping add passes that ChannelInfo to
            // SaveToCache.
            buttonAddCommand = new Command<ChannelInfo>(SaveToCache);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // LoadAdsRequest is a plain delegate field that stays null until something assigns it,
            // so the ?. makes this call do nothing in that case.
            facebookAdView.LoadAdsRequest?.Invoke();
        }

        /// <summary>
        /// Offers the bundled channels that are not cached yet and adds the one chosen. The first
        /// try block only builds the title list and shows its own alert on failure. The second
        /// block opens the sheet only when both _list and chdata are non-empty, so a failed load
        /// normally ends after the first alert.
        /// </summary>
        private async void BtnPopularChannels_Clicked(object sender, EventArgs e)
        {
            progress.Title = "Loading...";
            progress.Show();
            List<string> _list = new List<string>();
            ObservableCollection<Channel> chdata = new ObservableCollection<Channel>();
            try
            {
                facebookAdView.LoadAdsRequest?.Invoke();
                // The list is an embedded resource of the assembly holding ChannelsListMainPage; a
                // wrong resource name gives a null stream, the StreamReader constructor then
                // throws, and control reaches the catch below.
                var _assembly = typeof(ChannelsListMainPage).GetTypeInfo().Assembly;
                Stream stream = _assembly.GetManifestResourceStream("LorviDor.TV.Channels.json");
                using var reader = new StreamReader(stream);
                var datatext = reader.ReadToEnd();
                string jsondata = Preferences.Get("ChannelsData", null);
                ObservableCollection<Channel> cachedchannel = null;
                // With no cached data yet, cachedchannel stays null and every bundled channel is
                // offered.
                if (!string.IsNullOrEmpty(jsondata))
                {
                    cachedchannel = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Channel>>(jsondata);
                }
                chdata = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<Channel>>(datatext);
                // Matching is by Id with a linear scan of the cache for each item. Example:
                // bundled Ids A, B and C with A cached gives _list holding the titles of B and C.
                foreach (var item in chdata)
                {
                    bool isfound = false;
                    if (cachedchannel != null)
                        foreach (var cacheitem in cachedchannel)
                        {
                            if (cacheitem.Id == item.Id)
                            {
                                isfound = true;
                                break;
                            }
                        }
                    if (!isfound)
                    {
                        _list.Add(item.Title);
                    }
                }
                progress.Hide();
            }
            catch (Exception)
            {
                progress.Hide();
                await DisplayAlert("Load Channels Error!", "Unable to Load Channels Data, Please use search for your favourit channels", "OK");
            }
            try
            {
                if (_list.Count > 0 && chdata.Count > 0)
                {
                    // The result is the chosen button's text, here a channel title, or the cancel
                    // text, or null when the sheet is dismissed.
                    var action = await DisplayActionSheet("Select Channel", "Cancel", null, _list.ToArray());
                    if (action != null && !action.Equals("Cancel"))
                    {
                        progress.Title = "Please wait...";
                        progress.Show();
                        if (!string.IsNullOrEmpty(action) && !action.Equals("Cancel"))
                        {
                            facebookAdView.LoadAdsRequest?.Invoke();
                            string _id = "";
                            // Maps the chosen title back to its Id, and with duplicate titles the
                            // first match wins; if no title matches, _id stays empty and nothing
                            // is fetched.
                            foreach (var item in chdata)
                            {
                                if (item.Title == action)
                                {
                                    _id = item.Id;
                                    break;
                                }
                            }
                            if (!string.IsNullOrEmpty(_id))
                            {
                                // A false result from AddToCache is reported to the user as an
                                // existing channel; the flag below is set only when the add
                                // succeeded.
                                bool isadded = HelperMethods.AddToCache("ChannelsData", await client.GetChannelAsync(_id));
                                progress.Hide();
                                if (isadded)
                                {
                                    Portrait.MainPage.IsDataSourceModified = true;
                                    await DisplayAlert("Status", "Channel Added", "OK");
                                }
                                else
                                {
                                    await DisplayAlert("Status", "Channel Already Existed", "OK");
                                }
                            }
                        }
                    }
                }
                // Hides the dialog on paths that showed it but reached no Hide, such as a title
                // with no matching Id.
                if (progress.IsShowing)
                    progress.Hide();
            }
            catch (Exception ex)
            {
                progress.Hide();
                await DisplayAlert("Add Channel Error!", "Unable to Add Channel, Please make sure you have connected to Internet and you have access to Youtube", "OK");
            }
        }

        void DisplaChannelsList(List<string> list)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
            });
        }


        /// <summary>
        /// Fetches the full channel for a search result and caches it. The work is posted to the
        /// main thread as an async lambda, so the command returns before the fetch ends, and every
        /// exception is caught inside the lambda.
        /// </summary>
        void SaveToCache(ChannelInfo info)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    progress.Title = "Getting Channel...";
                    progress.Show();
                    Channel channel;
                    // A result may carry a user name instead of an Id; GetChannelIdAsync resolves
                    // it first, which costs a second request.
                    if (info.IsChannelUserName)
                    {
                        channel = await client.GetChannelAsync(await client.GetChannelIdAsync(info.Id));
                    }
                    else
                    {
                        channel = await client.GetChannelAsync(info.Id);
                    }
                    progress.Title = "Saving...";
                    if (HelperMethods.AddToCache("ChannelsData", channel))
                    {
                        // The result is removed from the list whether or not the add succeeds, so
                        // it cannot be added again from this page; IndexOf returns -1 when
                        // info.ChannelData is no longer present, and then nothing is removed.
                        var ind = datasource.IndexOf(info.ChannelData);
                        if (ind > -1)
                        {
                            datasource.RemoveAt(ind);
                            Portrait.MainPage.IsDataSourceModified = true;
                            await Task.Delay(10);
                        }
                        progress.Hide();
                    }
                    else
                    {
                        var ind = datasource.IndexOf(info.ChannelData);
                        if (ind > -1)
                            datasource.RemoveAt(ind);
                        progress.Hide();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Status", "Sorry! this channel cannot be add, Maybe it already existed", "OK");
                        });
                    }
                    if (progress.IsShowing)
                        progress.Hide();
                }
                catch (Exception ex)
                {
                    progress.Hide();
                    await DisplayAlert("Error!", "Please try again later...", "OK");
                }
            });
        }

        /// <summary>
        /// Runs a fresh search. Earlier results are cleared first, and the refresh indicator stays
        /// on until the end, also after an error. Items are added one at a time with a 5 ms pause,
        /// so the list fills gradually; 20 results take at least 100 ms.
        /// </summary>
        private async void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            datasource.Clear();
            searchResultList.IsRefreshing = true;
            try
            {               
                List<ChannelInfo> list = await HelperMethods.SearchChannels(searchBar.Text);
                    facebookAdView?.LoadAdsRequest?.Invoke();
                foreach (var item in list)
                {
                    item.ButtonCommand = buttonCommand;
                    item.ButtonAdd = buttonAddCommand;
                    datasource.Add(item);
                    await Task.Delay(5);
                }
            }
            catch (Exception ex)
            {
                // ex.Message is appended so the user sees the cause of the failure.
                await DisplayAlert("Error!", "Sorry! unable to process your request. please try again\n" + ex.Message, "OK");
            }
            searchResultList.IsRefreshing = false;
        }
    }
}
