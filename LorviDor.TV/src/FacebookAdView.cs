/*
 * A second ad banner element with no properties of its own, driven only through delegate fields
 * such as LoadAdsRequest, which CheckAds invokes.
 */
using LorviDor.TV;
using System;
using Xamarin.Forms;

namespace LorviDor.TV
{
    public class FacebookAdView : View
    {
        public Action AdLoaded;
        public Action AdOpened;
        public Action<int> AdFailedToLoad;
        public Action LoadAdsRequest;
        public Action OpenAlert;
        public Action CloseAlert;
    }
}
