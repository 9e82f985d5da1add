/*
 * Interstitial ad view contract: show call, load/open/close callbacks, and bool-returning
 * back-press forwarding.
 */
using System;

namespace LorviDor.TV
{
    public interface IAdMobInterstitialView
    {
        void ShowAd();
        Action OnAdLoad { get; set; }
        Action OnAdOpend { get; set; }
        Action OnAdClosed { get; set; }
        bool SendBackButtonPress();
    }
}
