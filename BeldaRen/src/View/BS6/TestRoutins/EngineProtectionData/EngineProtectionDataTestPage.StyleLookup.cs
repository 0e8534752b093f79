/*
 * Resolves a Style by resource key, searching the page's own resources before the application's,
 * and returns null when neither holds the key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.EngineProtectionData
{
    public partial class EngineProtectionDataTestPage : Views.BasePage
    {
        private Style FindStyle(string key)
        {
            // A key found here with a non-Style value returns null without falling back to the
            // application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
