/*
 * Image control that turns a web address string into its image source: setting ImageUrl builds a
 * new UriImageSource and assigns it to Source. It adds a two-day cache when EnableCache is true.
 * EnableCache should be set before ImageUrl, because the flag is read only when the address
 * changes.
 */
using System;
using Xamarin.Forms;
namespace LorviDor.TV
{
    public class ImageView: Image
    {
        public static readonly BindableProperty ImageUrlProperty = BindableProperty.Create(propertyName: nameof(ImageUrl), // here property name is string.
                                                         returnType: typeof(string), // here return type is string.
                                                            declaringType: typeof(ImageView),
                                                            defaultValue: default(string)); // default value is default value of string.

        public string ImageUrl
        {
            get
            {
                return (string)GetValue(ImageUrlProperty);
            }
            set
            {
                SetValue(ImageUrlProperty, value);
            }
        }

		/// <summary>
		/// Defaults to false, so the two-day cache settings below are skipped unless it is set.
		/// </summary>
		public static readonly BindableProperty EnableCacheProperty = BindableProperty.Create(propertyName: nameof(EnableCache), // here property name is string.
												 returnType: typeof(bool),
													declaringType: typeof(ImageView),
													defaultValue: default(bool));

		public bool EnableCache
		{
			get
			{
				return (bool)GetValue(EnableCacheProperty);
			}
			set
			{
				SetValue(EnableCacheProperty, value);
			}
		}

		public ImageView()
        {
        }

		/// <summary>
		/// Runs after every bindable property change. Only a non-blank ImageUrl change replaces
		/// Source, so clearing the address leaves the previous image on screen.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == ImageUrlProperty.PropertyName && !string.IsNullOrWhiteSpace(ImageUrl))
			{
				var imageSource = new UriImageSource();

				if (EnableCache)
				{
					imageSource.CacheValidity = TimeSpan.FromDays(2);
					imageSource.CachingEnabled = true;
				}

				// A non-blank address that isn't an absolute URI, such as a relative path, makes
				// the Uri constructor throw, so setting ImageUrl fails instead of showing nothing.
				imageSource.Uri = new Uri(ImageUrl);
				Source = imageSource;

			}
		}

        
		System.IO.Stream DownloadImage(string url)
		{
			var webRequest = System.Net.WebRequest.Create(new Uri(url));
			var response = webRequest.GetResponse();
			var stream = response.GetResponseStream();
			return stream;
            
		}
	}
}
