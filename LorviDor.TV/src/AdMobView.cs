/*
 * Defines a cross-platform ad banner element. Its ad unit is a bindable property, and its load,
 * open, failure and request events pass through public delegate fields.
 */
using Xamarin.Forms;

namespace LorviDor.TV
{
    public class AdMobView : View
    {
        /// <summary>
        /// Defaults to an empty string, so an unset ad unit is never null.
        /// </summary>
        public static readonly BindableProperty AdUnitIdProperty = BindableProperty.Create(propertyName: "AdUnitId",
            returnType: typeof(string),
            declaringType: typeof(AdMobView),
            defaultValue: string.Empty);

        public string AdUnitId
        {
            get { return (string)GetValue(AdUnitIdProperty); }
            set { SetValue(AdUnitIdProperty, value); }
        }

        public bool IsAdLoaded { get; set; }
        public bool IsAdOpened { get; set; }

        public System.Action AdLoaded;
        public System.Action AdOpened;
        public System.Action<int> AdFailedToLoad;
        public System.Action LoadAdsRequest;
        public System.Action<string> ToastMsg;
    }
}
