/*
 * Adds an ad view to the page's layout on construction and requests an ad five seconds later from
 * a background task, without waiting for the page to appear.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace LorviDor.TV
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page1 : ContentPage
    {
        public Page1()
        {
            InitializeComponent();
            FacebookAdView adview = new FacebookAdView();
            container.Children.Add(adview);

            Task.Run(async () => {
                await Task.Delay(5000);
                adview.LoadAdsRequest();
            });
        }

        
    }
}
