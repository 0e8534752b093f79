// Stands in for Rg.Plugins.Popup's NavigationExtensions (the app names the namespace and calls none of its members).
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
    }
}
