// Stands in for Xamarin.Essentials' Connectivity: the device reports internet access.
namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public enum NetworkAccess
    {
        Internet,
    }
}
