// Stands in for Xamarin.Essentials AppInfo and VersionTracking, whose netstandard build has no
// platform part. The app's version is the entry assembly's; the versions seen are kept in Preferences.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;

        public static string VersionString => Version.ToString(3);
        public static string BuildString => Version.Revision.ToString();
    }

    public static class VersionTracking
    {
        const string SharedName = "xamarin.essentials.versiontracking";

        /// <summary>Records this launch's version and build among those seen before.</summary>
        public static void Track()
        {
            Remember("VersionTracking.Versions", AppInfo.VersionString);
            Remember("VersionTracking.Builds", AppInfo.BuildString);
        }

        static void Remember(string key, string value)
        {
            var seen = Preferences.Get(key, "", SharedName).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (seen.Contains(value)) return;
            seen.Add(value);
            Preferences.Set(key, string.Join("|", seen), SharedName);
        }
    }
}
