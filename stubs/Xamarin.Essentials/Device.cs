// Stand-in for Xamarin.Essentials' Connectivity and DeviceDisplay (the served package throws
// off-device): the values come from PHONE_NETWORK_ACCESS and PHONE_ORIENTATION, read at each call.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
        {
            // Unset or unparsable gives Internet.
            get { return Setting("PHONE_NETWORK_ACCESS", NetworkAccess.Internet); }
        }

        internal static T Setting<T>(string name, T defaultValue) where T : struct, Enum
        {
            return Enum.TryParse(Environment.GetEnvironmentVariable(name), true, out T value) ? value : defaultValue;
        }
    }

    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    /// <summary>
    /// This struct holds only the orientation, while the Xamarin.Essentials struct also carries
    /// size, density and rotation.
    /// </summary>
    public readonly struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation orientation)
        {
            Orientation = orientation;
        }

        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get { return new DisplayInfo(Connectivity.Setting("PHONE_ORIENTATION", DisplayOrientation.Portrait)); }
        }
    }
}
