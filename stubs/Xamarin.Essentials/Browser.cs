// Stands in for Xamarin.Essentials Browser and Launcher, whose netstandard build has no platform part.
// No browser runs on this machine: opening an address prints it and remembers it as the last opened.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Uri LastOpenedUri { get; private set; }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            LastOpenedUri = uri;
            Console.WriteLine($"[browser] {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Uri LastOpenedUri { get; private set; }

        // Any absolute address can be opened here, since opening means printing it.
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri.IsAbsoluteUri);

        public static Task OpenAsync(string uri)
        {
            LastOpenedUri = new Uri(uri);
            Console.WriteLine($"[launcher] {LastOpenedUri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }
}
