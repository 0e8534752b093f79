// Stands in for Xamarin.Essentials' Connectivity: the device reports internet access until the host switches the network off.
namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public enum NetworkAccess
    {
        None,
        Internet,
    }
}
