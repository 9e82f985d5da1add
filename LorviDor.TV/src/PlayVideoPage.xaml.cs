/*
 * Plays one entry of a video list in a WebView by building an HTML5 player page at run time, and
 * lets the user step through the rest of the list. The constructor stores the chosen item, the
 * list and its index, wires list and WebView events, and queues LoadPlayerAsync. LoadPlayerAsync
 * resolves muxed stream URLs with YoutubeClient, writes them into an HTML string with a quality
 * selector, and hands it to the WebView. Next and previous requests come back from the page's
 * script through JSInterface delegates into PlayTappedVideo, which updates currentItemIndex and
 * _info and reloads. Device orientation decides which controls, the list and the ad layout are
 * shown, both at load time and on each WebView size change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using YoutubeExplode;

namespace LorviDor.TV
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayVideoPage : ContentPage
    {
        /// <summary>
        /// Position of the playing item in _videosList, read and written by the next/prev handler
        /// and PlayTappedVideo; AssignListsVideoSource selects the list row at this index.
        /// </summary>
        private int currentItemIndex;
        private System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// The video that should be playing now; LoadPlayerAsync compares its argument against this
        /// after the network await and drops results for any other video.
        /// </summary>
        VideoInfo _info;

        private List<VideoInfo> _videosList;
        /// <summary>
        /// Orientation captured at the start of each load; it fixes the initial arrow visibility
        /// and video height written into the generated HTML.
        /// </summary>
        bool isLandscap = false;
        public PlayVideoPage(VideoInfo info, List<VideoInfo> list, int index)
        {
            InitializeComponent();
            _info = info;
            _videosList = list;
            currentItemIndex = index;
            listView.ItemTapped += ListView_ItemTapped;
            listView.ItemSelected += ListView_ItemSelected;
            webview.SizeChanged += View_SizeChanged;
            // Posted to the main thread's queue rather than called directly from the constructor.
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadPlayerAsync(info);
            });
        }

        /// <summary>
        /// Shows an interstitial ad through a platform service, but only while the display is in
        /// landscape.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                DependencyService.Get<IFacebookAdInterstitial>().ShowAd();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reapplies the orientation layout on reappearance: landscape hides the ad layout and
            // calls the page's landscap() script, portrait shows it and requests ads.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                adLayout.IsVisible = false;
               webview.Eval("landscap()");
            }
            else
            {
                adLayout.IsVisible = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    adView?.LoadAdsRequest?.Invoke();
                });
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Scrolls without animation; since AssignListsVideoSource sets SelectedItem on each
            // load, this keeps the playing video's row on screen.
            listView.ScrollTo(e.SelectedItem, ScrollToPosition.MakeVisible, false);
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped row's index is used directly as an index into _videosList, which holds
            // because that list is the ListView's ItemsSource.
            PlayTappedVideo(e.ItemIndex);
        }

        /// <summary>
        /// Runs the whole load inside async void, so failures are caught here and turned into an
        /// alert followed by leaving the page; being offline takes the same path.
        /// </summary>
        private async void LoadPlayerAsync(VideoInfo info)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {

                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        isLandscap = true;
                    }
                    else
                    {
                        isLandscap = false;
                    }
                    // Delegates and list binding are reset on every load, before the network call,
                    // so the list shows the new selection while streams are fetched.
                    InitiJSInterfaceExecution();
                    AssignListsVideoSource();
                    var youtube = new YoutubeClient();

                    var streamManifest = await youtube.GetVideoMediaStreamInfosAsync(info.VideoId);

                    // Guards against overlapping loads: if video B is tapped while A's request is
                    // pending, _info is B when A's await returns, so A stops here and only B's
                    // load writes the WebView.
                    if (info != _info)
                        return;
                    // At least one muxed stream of height 360 or less is required; otherwise the
                    // user is told and the page is popped.
                    if (streamManifest != null && streamManifest.Muxed.Count(v => v.Resolution.Height <= 360) > 0)
                    {
                        // Takes the first match in the manifest's own order, not the tallest one
                        // under the limit.
                        var q1 = streamManifest.Muxed.Where(v => v.Resolution.Height <= 360).FirstOrDefault();

                        string qualityOpts = "";
                        bool selectedAdded = false;
                        // Every stream sharing q1's resolution collapses into one selected option
                        // carrying q1's URL; the others each get an option. Example: muxed [360a,
                        // 144, 360b, 720] gives q1 = 360a and options 360a (selected), 144, 720.
                        foreach (var q in streamManifest.Muxed)
                        {
                            if (q.Resolution == q1.Resolution)
                            {
                                if (!selectedAdded)
                                {
                                    qualityOpts += "<option value='" + EncodeHtml(q1.Url) + "' selected  type=''>" + EncodeHtml(q1.VideoQualityLabel) + "</option>";
                                    selectedAdded = true;
                                }
                            }
                            else
                                qualityOpts += "<option value='" + EncodeHtml(q.Url) + "' type=''>" + EncodeHtml(q.VideoQualityLabel) + "</option>";
                        }
                        // Arrows start visible only in landscape; later changes go through the
                        // page's landscap() and portrait() functions.
                        string arrowsDisplay = isLandscap ? "inline" : "none";
                        // Every inserted value passes through EncodeHtml so quotes or angle
                        // brackets in URLs, titles or labels cannot end the single-quoted
                        // attributes. In the script, the ended event and the arrow links call
                        // JSInterface.DoExecuteScript with 'next' or 'prev', which reaches the
                        // Execute delegate set in InitiJSInterfaceExecution. The download link is
                        // shown only when controlsList is missing or lacks nodownload, and
                        // choosing a quality swaps the source URL and reloads.
                        string html = @"<!DOCTYPE html> 
            <html> 
                <head>
                    <style>
                        #container{
                            position:relative;
                        }
                        #left {
                            position: absolute;
                            top: 2px;
                            left: 2px;
                            opacity: 0.5;
                            display: " + arrowsDisplay + @";
                        }

                        #right {
                            position: absolute;
                            top: 2px;
                            right: 2px;
                            opacity: 0.5;
                            display: " + arrowsDisplay + @";
                        }
                        a.button {
                            -webkit-appearance: button;
                            -moz-appearance: button;
                            appearance: button;

                            text-decoration: none;
                            color: initial;
                        }
                    </style>

                </head>
            <body style='background-color:black;'> 
            <div id='container'>
                <div id='videoDiv'>
                <video id='vd' style='width: 100%; height: " + (isLandscap ? "99%" : "auto") + @"' preload='auto' autoplay controls  poster='" + EncodeHtml(info.Thumbnail) + @"'>
                    <source src='" + EncodeHtml(q1.Url) + @"' type='video/mp4' id='source' />
                    Your browser does not support HTML5 video.
                </video>
                </div>
                <i id='left'> <a href='#' onclick='playPrev()'><img src='left.png' width='48' height='48' /> </a></i>
                <i id='right'> <a href='#' onclick='playNext()'><img src='right.png' width='48' height='48' /></a> </i>
                <div><a href='" + EncodeHtml(q1.Url) + @"' class='button' id='lnkDownload' download='" + EncodeHtml(info.Title) + @"' style='display:none;float:left'> - Download Video - </a>
                <select id='videoQuality' onchange='playVideo(this);' style='float:right;display:inline'>
                    " + qualityOpts + @"
                </select></div>
                <span style='float:clear;'></>
            </div>
            <script type='text/javascript'>
                                       
            var vid = document.getElementById('vd'); 

            vid.onended = function() {
                playNext();
            };

            if(vid.controlsList == undefined)
                document.getElementById('lnkDownload').style.display = 'inline';
            else{
                var supported = vid.controlsList.supports('nodownload');
                if(!supported)
                    document.getElementById('lnkDownload').style.display = 'inline';
            }

            function playVideo(obj){
                var source = document.getElementById('source')
                source.src = obj.value;  
                //var tp = obj.options[obj.selectedIndex].getAttribute('type');
                //source.setAttribute('type',tp);
                vid.load();
                vid.volume =1.0;
                vid.play();
                document.getElementById('lnkDownload').href = obj.value;
            }

            function showNextPrev(disp){
                document.getElementById('left').style.display=disp;
                document.getElementById('right').style.display=disp;
            }

            function playNext(){
                JSInterface.DoExecuteScript('next');
            }

            function playPrev(){
                JSInterface.DoExecuteScript('prev');
            }

            function landscap(){
                    showNextPrev('inline');
                    document.getElementById('videoQuality').style.display = 'none';
                    document.getElementById('vd').style.height = '99%';
            }
            function portrait(){
                    showNextPrev('none');
                    document.getElementById('videoQuality').style.display = 'inline';
                    document.getElementById('vd').style.height = null;
            }
            function showHide(disp){ document.getElementById('description').style.display=disp;}
            </script>
            </body> 
            </html>";

                        var source = new HtmlWebViewSource
                        {
                            Html = html
                        };
                        // A platform-supplied base URL lets the relative left.png and right.png
                        // images resolve.
                        source.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
                        webview.Source = source;
                    }
                    else
                    {
                        await DisplayAlert("Video Error", "Unable to Play video in low format", "OK");
                        await Navigation.PopAsync();
                    }

                    // Reached after either branch, so the progress bar also hides when the page is
                    // being popped.
                    bar.IsVisible = false;

                    // Banner ads are requested only in portrait, the orientation in which the ad
                    // layout is shown.
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                    {
                        adView?.LoadAdsRequest?.Invoke();
                    }

                  
                }
                catch (Exception)
                {
                    await DisplayAlert("Connection Issue", "Request Timeout, Possible Reasons\n 1. Your Internet Connection is dropped\n2. Your Internet Connection speed is very slow\n3. You don't have access to youtube\n4. This video is not supported in your country\n-> Please Try again later <-", "OK");
                    // The pop is started without being awaited.
                    Navigation.PopAsync(true);
                }
            }
            else
            {
                await DisplayAlert("Connection Error!", "Sorry! you are not connected to internet", "OK");
                Navigation.PopAsync(true);
            }

        }


        /// <summary>
        /// Installs the handlers the page's script reaches through JSInterface: Execute for next
        /// and previous, LoadVideo for a list index passed as a string.
        /// </summary>
        private void InitiJSInterfaceExecution()
        {
            JSInterface.Execute = (command) =>
               {

                   // Any command other than "next" is treated as previous.
                   if (command.Equals("next"))
                       currentItemIndex++;
                   else
                   {
                       // Previous is clamped at zero, so stepping back from the first video
                       // reloads the first video.
                       currentItemIndex = currentItemIndex - 1 < 0 ? 0 : currentItemIndex - 1;
                   }

                   // Next wraps past the end: with 5 videos at index 4, next gives 5, which fails
                   // this test, so playback restarts at index 0.
                   if (currentItemIndex < _videosList.Count)
                   {
                       PlayTappedVideo(currentItemIndex);
                   }
                   else
                   {
                       currentItemIndex = 0;
                       PlayTappedVideo(currentItemIndex);
                   }
               };
            JSInterface.LoadVideo = (index) =>
            {

                // int.Parse throws FormatException on non-numeric text and PlayTappedVideo throws
                // on an index outside the list.
                PlayTappedVideo(int.Parse(index));
            };
        }

        /// <summary>
        /// Variant of LoadPlayerAsync that gets its streams from
        /// Youtube.ChannelPlaylists.Playlist.GetVideoUrl, picks the first at or below 720, tags
        /// each option with its MIME type so playVideo can set the source type, and pops to the
        /// root page on failure.
        /// </summary>
        private async void LoadPlayerAsync_Backup(VideoInfo info)
        {
            try
            {

                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    isLandscap = true;
                }
                // Same next/prev logic as InitiJSInterfaceExecution, with the same clamp at zero
                // and wrap to zero.
                JSInterface.Execute = (command) =>
                {

                    if (command.Equals("next"))
                        currentItemIndex++;
                    else
                    {
                        currentItemIndex = currentItemIndex - 1 < 0 ? 0 : currentItemIndex - 1;
                    }

                    if (currentItemIndex < _videosList.Count)
                    {
                        PlayTappedVideo(currentItemIndex);
                    }
                    else
                    {
                        currentItemIndex = 0;
                        PlayTappedVideo(currentItemIndex);
                    }
                };
                var playlist = await Youtube.ChannelPlaylists.Playlist.GetVideoUrl(info.VideoId);
                if (playlist != null && playlist.Count() > 0)
                {
                    // First entry in list order with resolution at or under 720.
                    var q1 = playlist.Where(v => v.Resolution <= 720).FirstOrDefault();

                    string qualityOpts = "";
                    bool selectedAdded = false;

                    foreach (var q in playlist)
                    {
                        if (q.Resolution == q1.Resolution)
                        {
                            if (!selectedAdded)
                            {
                                // The lowercased MIME type goes into the option's type attribute,
                                // which this page's playVideo copies onto the source element.
                                qualityOpts += "<option value='" + EncodeHtml(q1.Url) + "' selected  type='" + EncodeHtml(q1.MimeType.ToString().ToLower()) + "'>" + EncodeHtml(q1.ResolutionLabel) + "</option>";
                                selectedAdded = true;
                            }
                        }
                        else
                            qualityOpts += "<option value='" + EncodeHtml(q.Url) + "' type='" + EncodeHtml(q.MimeType.ToString().ToLower()) + "'>" + EncodeHtml(q.ResolutionLabel) + "</option>";
                    }
                    string arrowsDisplay = isLandscap ? "inline" : "none";
                    string html = @"<!DOCTYPE html> 
            <html> 
                <head>
                    <style>
                        #container{
                            position:relative;
                        }
                        #left {
                            position: absolute;
                            top: 8px;
                            left: 8px;
                            display: " + arrowsDisplay + @";
                        }

                        #right {
                            position: absolute;
                            top: 8px;
                            right: 8px;
                            display: " + arrowsDisplay + @";
                        }
                        a.button {
                            -webkit-appearance: button;
                            -moz-appearance: button;
                            appearance: button;

                            text-decoration: none;
                            color: initial;
                        }
                    </style>

                </head>
            <body style='background-color:black;'> 
            <div id='container'>
                <div id='videoDiv'>
                <video id='vd' style='width: 100%; height: " + (isLandscap ? "99%" : "auto") + @"' preload='auto' autoplay controls  poster='" + EncodeHtml(info.Thumbnail) + @"'>
                    <source src='" + EncodeHtml(q1.Url) + @"' type='video/mp4' id='source' />
                    Your browser does not support HTML5 video.
                </video>
                </div>
                <i id='left'> <a href='#' onclick='playPrev()'><img src='left.png' width='48' height='48' /> </a></i>
                <i id='right'> <a href='#' onclick='playNext()'><img src='right.png' width='48' height='48' /></a> </i>
                <div><a href='" + EncodeHtml(q1.Url) + @"' class='button' id='lnkDownload' download='" + EncodeHtml(info.Title) + @"' style='display:none;float:left'> - Download Video - </a>
                <select id='videoQuality' onchange='playVideo(this);' style='float:right;display:inline'>
                    " + qualityOpts + @"
                </select></div>
                <span style='float:clear;'></>
            </div>
            <script type='text/javascript'>
                                       
            var vid = document.getElementById('vd'); 

            vid.onended = function() {
                playNext();
            };

            if(vid.controlsList == undefined)
                document.getElementById('lnkDownload').style.display = 'inline';
            else{
                var supported = vid.controlsList.supports('nodownload');
                if(!supported)
                    document.getElementById('lnkDownload').style.display = 'inline';
            }

            function playVideo(obj){
                var source = document.getElementById('source')
                source.src = obj.value;  
                var tp = obj.options[obj.selectedIndex].getAttribute('type');
                source.setAttribute('type',tp);
                vid.load();
                vid.volume =1.0;
                vid.play();
                document.getElementById('lnkDownload').href = obj.value;
            }

            function showNextPrev(disp){
                document.getElementById('left').style.display=disp;
                document.getElementById('right').style.display=disp;
            }

            function playNext(){
                JSInterface.DoExecuteScript('next');
            }

            function playPrev(){
                JSInterface.DoExecuteScript('prev');
            }

            function landscap(){
                    showNextPrev('inline');
                    document.getElementById('videoQuality').style.display = 'none';
                    document.getElementById('vd').style.height = '99%';
            }
            function portrait(){
                    showNextPrev('none');
                    document.getElementById('videoQuality').style.display = 'inline';
                    document.getElementById('vd').style.height = null;
            }
            function showHide(disp){ document.getElementById('description').style.display=disp;}
            </script>
            </body> 
            </html>";

                    var source = new HtmlWebViewSource
                    {
                        Html = html
                    };
                    source.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
                    webview.Source = source;
                }
                else
                {
                    await DisplayAlert("Video Error", "Unable to Play video in low format", "OK");
                    await Navigation.PopAsync();
                }

                bar.IsVisible = false;

                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                {
                    adView?.LoadAdsRequest?.Invoke();
                }

            }
            catch (Exception)
            {
                await DisplayAlert("Connection Issue", "Request timeout, please check your internet connection", "OK");
                // Unlike LoadPlayerAsync, failure here returns to the root page rather than the
                // previous one.
                Navigation.PopToRootAsync(true);
            }
        }


        /// <summary>
        /// Convert.ToString turns null into an empty string, and WebUtility.HtmlEncode escapes
        /// ampersands, angle brackets and both quote kinds; for example a title "Tom's" becomes
        /// "Tom&amp;#39;s".
        /// </summary>
        private static string EncodeHtml(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Rebinds the list and selects the row at currentItemIndex; that selection raises
        /// ItemSelected, which scrolls the row into view. The index must be inside _videosList or
        /// the indexer throws. Awaiting an already completed task does not yield, so the body
        /// finishes before the caller continues.
        /// </summary>
        private async void AssignListsVideoSource()
        {
            listView.ItemsSource = _videosList;
            listView.HasUnevenRows = true;
            listView.Margin = new Thickness(10, 0, 10, 0);
            listView.SelectedItem = _videosList[currentItemIndex];
            await Task.CompletedTask;
        }
        /// <summary>
        /// Treats each WebView size change as a possible orientation change: landscape hides the ad
        /// layout and list and switches the page to full height, portrait restores them.
        /// </summary>
        private void View_SizeChanged(object sender, EventArgs e)
        {

            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                webview.Eval("landscap()");
                adLayout.IsVisible = false;
                listView.IsVisible = false;
            }
            else
            {
                webview.Eval("portrait()");
                adLayout.IsVisible = true;
                listView.IsVisible = true;
            }

        }

        /// <summary>
        /// Updates the index and _info at once, so any load still awaiting sees the mismatch and
        /// stops, while the UI work is posted to the main thread for callers such as the
        /// JSInterface delegates.
        /// </summary>
        private void PlayTappedVideo(int index)
        {
            currentItemIndex = index;
            // Throws ArgumentOutOfRangeException for an index outside the list; the next/prev
            // handler keeps its index in range before calling.
            _info = _videosList[currentItemIndex];
            Device.BeginInvokeOnMainThread(() =>
            {
                bar.IsVisible = true;
                AssignListsVideoSource();
                LoadPlayerAsync(_info);
            });
        }
    }
}
