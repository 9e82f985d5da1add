/*
 * Starts the app on a tabbed main page inside a navigation stack. It calls
 * StopBroadcastReceiverService on the injected interstitial service whenever the app starts or
 * resumes.
 */
using LorviDor.TV.Portrait;
using Plugin.LatestVersion;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorviDor.TV
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Resolved once when the App is constructed, before the constructor body runs.
        /// </summary>
        IAdInterstitialService service = DependencyService.Get<IAdInterstitialService>();
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new TabbedMainPage());

        }
        protected override void OnStart()
        {
            service.StopBroadcastReceiverService();
        }



        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {
            service.StopBroadcastReceiverService();

        }

    }



}
