/*
 * Backs the main tabbed screen; its tabs and hidden navigation bar come from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorviDor.TV.Portrait
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedMainPage : TabbedPage
    {
        public TabbedMainPage()
        {
            // Builds the tabs from markup; without this call the page has no tabs.
            this.InitializeComponent();
        }
    }
}
