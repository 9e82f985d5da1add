// Stand-in for the Plugin.LatestVersion package (app store, not served): the store's version comes
// from STORE_VERSION (none: the installed app is the latest); opening the store is only reported.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.LatestVersion.Abstractions;

namespace Plugin.LatestVersion.Abstractions
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new StoreVersion();

        class StoreVersion : ILatestVersion
        {
            public Task<bool> IsUsingLatestVersion()
            {
                var store = Environment.GetEnvironmentVariable("STORE_VERSION");
                if (string.IsNullOrEmpty(store))
                {
                    return Task.FromResult(true);
                }
                return Task.FromResult(App().GetName().Version >= Version.Parse(store));
            }

            public Task OpenAppInStore()
            {
                Trace.WriteLine($"store: would open the store page of {App().GetName().Name}", "phone");
                return Task.CompletedTask;
            }

            static Assembly App()
            {
                return Xamarin.Forms.Application.Current.GetType().Assembly;
            }
        }
    }
}
