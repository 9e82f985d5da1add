/*
 * Scrapes a video site's channel search results into ChannelInfo items. It also keeps a JSON list
 * of channels in device preferences under a key the caller gives, and picks which of two ad
 * banners to show and ask for ads. SearchChannels reads only the network and AddToCache reads only
 * preferences, so they do not depend on each other. CheckAds sets visibility on both ad views and
 * fires the chosen view's LoadAdsRequest callback, sometimes after a delay.
 */
using LtGt;
using LtGt.Models;
using Newtonsoft.Json;
using Plugin.LatestVersion;
using Plugin.LatestVersion.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using YoutubeExplode;
using YoutubeExplode.Models;
using YoutubeExplode.Models.MediaStreams;
using Channel = YoutubeExplode.Models.Channel;

namespace LorviDor.TV
{
    class HelperMethods
    {
        public static async Task<List<ChannelInfo>> SearchChannels(string query)
        {
            var data = new List<ChannelInfo>();
   
            try
            {
                using WebClient client = new WebClient();
                var htmlParser = HtmlParser.Default;

                // The query is joined as is after a fixed quoted prefix, and the trailing
                // parameters are passed exactly as given.
                var url = Youtube.ChannelPlaylists.Playlist.YoutubeUrl + "/results?search_query=\"Pakistani\" " + query + "&sp=EgIQAg%253D%253D&hl=en";

                string response = await client.DownloadStringTaskAsync(url);
                var document = htmlParser.ParseDocument(response);

                // Takes the first results list and then the div elements that are direct children
                // of its li elements. If that list is absent, the chained call fails and the catch
                // below returns the empty list.
                var items = document.GetElementsBySelector("ol.item-section").FirstOrDefault().GetElementsBySelector("li>div");
     
                foreach (var item in items)
                {
                    var link = item.GetElementsByTagName("a").FirstOrDefault();
                    // Items without an anchor are skipped entirely.
                    if (link != null)
                    {

                        // Each field starts as an empty string, so a missing title, count or
                        // description leaves a blank rather than a null.
                        string linkValue = "";
                        string imageValue = "";
                        string titleValue = "";
                        string descrValue = "";
                        string videoCountValue = "";

                        var titleHtmlEl = item.GetElementsBySelector("a.yt-uix-tile-link").FirstOrDefault();
                        if (titleHtmlEl != null)
                            titleValue = titleHtmlEl.GetAttribute("title").Value;

                        if (link != null)
                        {
                            linkValue = link.GetAttribute("href").Value;
                            // If the anchor holds no img element this throws, and the catch
                            // returns only the items gathered before this one.
                            imageValue = link.GetElementsByTagName("img").FirstOrDefault().GetAttribute("src").Value;
                        }

                        var videosHtmlEl = item.GetElementsBySelector("ul>li").FirstOrDefault();
                        if (videosHtmlEl != null)
                        {
                            videoCountValue = videosHtmlEl.GetInnerText();
                        }

                        var descrHtmlEl = item.GetElementsByClassName("yt-lockup-description").FirstOrDefault();
                        if (descrHtmlEl != null)
                        {
                            descrValue = descrHtmlEl.GetInnerText();
                        }



                        // Id strips the path prefix. For example, "/user/abc" gives Id "abc" with
                        // IsChannelUserName true, and "/channel/UC1" gives "UC1" with it false.
                        data.Add(new ChannelInfo()
                        {
                            Url = "https://www.youtube.com" + linkValue,
                            Id = linkValue.StartsWith("/user/") ? linkValue.Replace("/user/", "") : linkValue.Replace("/channel/", ""),
                            IsChannelUserName = linkValue.StartsWith("/user/"),
                            LogoUrl = imageValue,
                            Title = titleValue,
                            Description = descrValue,
                            VideosCount = videoCountValue
                        });
                    }
                }

           
                return data;
            }
            catch (Exception ex) when (!(ex is WebException))
            {
                // A parsing failure is swallowed, and the empty or partial list is returned; a
                // network failure reaches the caller.
                return data;
            }

               
        }

        /// <summary>
        /// Appends a channel to the JSON list stored under key, creating the list on first use. It
        /// returns false only when a channel with the same Id is already stored.
        /// </summary>
        public static bool AddToCache(string key, YoutubeExplode.Models.Channel channelToAdd)
        {
            bool isAdded = false;
            if (Xamarin.Essentials.Preferences.ContainsKey(key))
            {
                string savedChannelsString = Xamarin.Essentials.Preferences.Get(key, null);


                // The whole stored list is read here and written back on success, so every add
                // rewrites the complete list.
                var savedChannels = JsonConvert.DeserializeObject<List<YoutubeExplode.Models.Channel>>(savedChannelsString);

                if (!savedChannels.Exists(x => x.Id == channelToAdd.Id))
                {
                    savedChannels.Add(channelToAdd);

                    string savedChannelsStringToStore = JsonConvert.SerializeObject(savedChannels);

                    Xamarin.Essentials.Preferences.Set(key, savedChannelsStringToStore);

                    isAdded = true;
                }


            }
            else
            {

                string savedChannelsStringToStore = JsonConvert.SerializeObject(new List<YoutubeExplode.Models.Channel>() { channelToAdd });

                Xamarin.Essentials.Preferences.Set(key, savedChannelsStringToStore);

                isAdded = true;
            }

            return isAdded;
        }

        /// <summary>
        /// Always returns true, so CheckAds takes the Facebook branch.
        /// </summary>
        public static bool IsFacebookAvailable
        {

            get
            {
                return true;
            }
        }

        /// <summary>
        /// Shows exactly one of the two views and, when makeAdReques is set, asks that view for
        /// ads. Because the method is async void, callers cannot await it or observe its delay.
        /// </summary>
        public static async void CheckAds(AdMobView adView, FacebookAdView facebookAdView, bool makeAdReques = false, bool inDisplaying = false)
        {

            if (IsFacebookAvailable)
            {
                facebookAdView.IsVisible = true;
                adView.IsVisible = false;

                if (makeAdReques)
                {
                    if (inDisplaying)
                    {
                        // While an ad is being displayed, the new request is held back for eight
                        // seconds.
                        await Task.Delay(8000);

                        facebookAdView.LoadAdsRequest?.Invoke();
                    }
                    else
                    {
                        facebookAdView.LoadAdsRequest?.Invoke();
                    }
                }
            }
            else
            {
                adView.IsVisible = true;
                facebookAdView.IsVisible = false;

                if (makeAdReques)
                {
                    adView.LoadAdsRequest?.Invoke();
                }
            }

        }
    }

    /// <summary>
    /// Row model for one searched channel, holding the scraped fields plus two commands and a
    /// selection flag.
    /// </summary>
    public class ChannelInfo
    {

        public ChannelInfo()
        {
            // ChannelData refers to the instance itself, so any binding through it resolves to the
            // same item.
            ChannelData = this;
        }

        public bool IsSelected { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public string LogoUrl { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public string VideosCount { get; set; }
        public bool IsChannelUserName { get; set; }

        public System.Windows.Input.ICommand ButtonCommand { get; set; }
        public System.Windows.Input.ICommand ButtonAdd { get; set; }
        public ChannelInfo ChannelData { get; set; }
        
    }



}
