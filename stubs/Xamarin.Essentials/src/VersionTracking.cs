// Stands in for Xamarin.Essentials' VersionTracking: the build number of the installed app.
namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static string CurrentBuild => "1";
    }
}
