/*
 * Builds the landscape home page from its compiled XAML markup, with no further behavior.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Acr.UserDialogs;

namespace LorviDor.TV.Landscape
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandscapeHomePage : ContentPage
    {
        public LandscapeHomePage()
        {
            // Creates the XAML elements and sets the adView, layoutContainer and searchFAButton
            // fields, so it must run before they are used.
            InitializeComponent();
        }
    }
}
