// Stands for Plugin.LatestVersion: the store's version of the app (CYVIDOR_STORE_VERSION; unset: the installed one) and opening the store.
using System;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.LatestVersion.Abstractions;
using Xamarin.Essentials;

namespace Plugin.LatestVersion.Abstractions
{
    public interface ILatestVersion
    {
        string InstalledVersionNumber { get; }

        Task<bool> IsUsingLatestVersion();

        Task<string> GetLatestVersionNumber();

        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new LatestVersionImplementation();
    }

    internal class LatestVersionImplementation : ILatestVersion
    {
        public string InstalledVersionNumber => AppInfo.VersionString;

        public Task<string> GetLatestVersionNumber()
        {
            string store = Environment.GetEnvironmentVariable("CYVIDOR_STORE_VERSION");
            return Task.FromResult(string.IsNullOrWhiteSpace(store) ? InstalledVersionNumber : store.Trim());
        }

        public async Task<bool> IsUsingLatestVersion()
        {
            string latest = await GetLatestVersionNumber();
            if (Version.TryParse(Normalize(latest), out Version store) && Version.TryParse(Normalize(InstalledVersionNumber), out Version installed))
            {
                return installed >= store;
            }
            return string.Equals(latest, InstalledVersionNumber);
        }

        public Task OpenAppInStore()
        {
            // Nothing is opened here; the store address only goes to DeviceActions.Record, whereas
            // the real plugin opens the app's store page.
            DeviceActions.Record("store market://details?id=" + Assembly.GetEntryAssembly()?.GetName().Name);
            return Task.CompletedTask;
        }

        // "1.2" and "1.2.0.0" are the same version.
        private static string Normalize(string version)
        {
            string[] parts = version.Split('.');
            return string.Join(".", parts) + string.Concat(System.Linq.Enumerable.Repeat(".0", Math.Max(0, 4 - parts.Length)));
        }
    }
}
