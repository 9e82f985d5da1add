/*
 * Hands an episode id to the external YouTube app, or falls back to a browser prompt when it is
 * absent. The constructor stores the id and queues the launch on the main thread. The
 * _youtubeOpened flag is set just before the external activity starts. When the page shows again
 * after the user returns, OnAppearing sees the flag and pops the page, so the user never lands
 * back on the loading message.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorviDor.TV.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandscapeYTPlayerPage : ContentPage
    {
        private string _videoId = "";
        System.Timers.Timer timer = new System.Timers.Timer();
        bool _youtubeOpened = false;
        public LandscapeYTPlayerPage(string videoId)
        {
            InitializeComponent();
            _videoId = videoId;
            // Queued rather than called directly, so the launch runs after the constructor returns
            // and on the UI thread that the label change and the alert need.
            Device.BeginInvokeOnMainThread(() =>
            {
                LaunchInYoutube(_videoId);
            });
        }
        private async void LaunchInYoutube(string videoId)
        {
            _youtubeOpened = false;
            var intent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage("com.google.android.youtube");
            // The phone app's launch intent is tried first, then the TV app's; the intent is only
            // a presence check, and playback uses a separate view intent.
            intent = intent ?? Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage("com.google.android.youtube.tv");
            if (intent != null)
            {
                // A vnd.youtube URI with the raw id, e.g. "vnd.youtube:abc123".
                var vIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("vnd.youtube:" + videoId));
                vIntent.PutExtra("force_fullscreen", true);
                vIntent.PutExtra("force_finishOnEnd", true);
                vIntent.AddFlags(Android.Content.ActivityFlags.NoHistory | Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.ExcludeFromRecents | Android.Content.ActivityFlags.NoUserAction | Android.Content.ActivityFlags.ClearTask);
                // Set before StartActivity so it is already true when OnAppearing runs on return.
                _youtubeOpened = true;
                Android.App.Application.Context.StartActivity(vIntent);
            }
            else
            {
                labelMesage.Text = "Sorry! you dont have youtube installed...";
                labelMesage.TextColor = Color.OrangeRed;
                // Resolves true for "Yes Please" and false for "No Thanks".
                var action = await DisplayAlert("App Erro!", "Sorry! You don't have youtube installed in your Device\nInstall Youtube First then try to use this option\nDo you want to open it in WebBrowser?"
                 , "Yes Please", "No Thanks");
                if (action == true)
                {   
                    Device.OpenUri(new Uri($"https://www.youtube.com/watch?v={videoId}"));
                }
                else
                {
                    Navigation.PopAsync();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Stays false in the fallback branch, so the error message remains visible there.
            if(_youtubeOpened == true)
            {
                Navigation.PopAsync();
            }
        }
    }
}
