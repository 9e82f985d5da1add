/*
 * Interstitial ad contract: show call plus loaded, opened, dismissed and failure callbacks,
 * failure carrying an int.
 */
using System;

namespace LorviDor.TV
{
    public interface IFacebookAdInterstitial
    {
        Action AdLoaded { get; set; }
        Action AdOpened { get; set; }
        Action AdDismissed { get; set; }
        Action<int> AdFailedToLoad { get; set; }
        void ShowAd();
    }
}
