/*
 * Tests app start-up through AppTest's Start, Screen and Answer. On a first start it expects a
 * notice, then an Add Channels question whose Yes opens the add-channels page. A STORE_VERSION of
 * 1.0.1 is expected to raise an update alert, while 1.0.0 raises none.
 */
using Xamarin.Essentials;
using Xunit;

namespace LorviDor.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstStartShowsTabsNoticeAndAddChannelsQuestion_SecondStartShowsSavedChannel()
        {
            Start();
            Assert.Contains("interstitial service: broadcast receiver stopped", Screen);
            Assert.Contains("tabs: [1] Channels* [2] Favorite Dramas", Screen);
            Assert.Contains("ALERT Attention!", Screen);
            Answer("OK");
            Assert.Contains("ALERT Add Channels", Screen);
            Answer("Yes");
            Assert.Contains("== LandscapeAddChannelsPage", Screen);

            // Disposing the phone and creating a new one simulates a second launch; with a channel
            // saved first, that launch shows no alerts.
            Phone.Dispose();
            Phone = new LorviDor.Phone.Phone();
            Saved(DramaNagar);
            Start();
            Assert.DoesNotContain("ALERT", Screen);
            Assert.Contains("image http://img.test/" + DramaNagar + ".jpg\n  Drama Nagar\n", Screen);
        }

        [Fact]
        public void NewerStoreVersionAsksToUpdate()
        {
            System.Environment.SetEnvironmentVariable("STORE_VERSION", "1.0.1");
            Saved(DramaNagar);
            Start();
            Assert.Contains("ALERT App Update!", Screen);
            Answer("Cancel");
            Assert.DoesNotContain("ALERT", Screen);

            // Environment variables are process-wide, so the version is set back before
            // restarting; otherwise the second start would still see 1.0.1.
            System.Environment.SetEnvironmentVariable("STORE_VERSION", "1.0.0");
            Phone.Dispose();
            Phone = new LorviDor.Phone.Phone();
            Start();
            Assert.DoesNotContain("ALERT", Screen);
        }
    }
}
