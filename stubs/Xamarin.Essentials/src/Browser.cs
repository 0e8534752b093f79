// Stands in for Xamarin.Essentials' Browser: the page the device would open is written to standard output.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            return OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
    }
}
