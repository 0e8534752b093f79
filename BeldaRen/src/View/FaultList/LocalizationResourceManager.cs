using System.Globalization;
using System.Resources;

namespace BeldaRen.Localisation
{
    /// <summary>
    /// Looks up the app's texts by key in the resources BeldaRen.Resx.AppResources for the current
    /// UI culture. A key that has no text there is shown as the key itself.
    /// </summary>
    public class LocalizationResourceManager
    {
        private readonly ResourceManager resourceManager = new ResourceManager("BeldaRen.Resx.AppResources", typeof(App).Assembly);

        public static LocalizationResourceManager Instance { get; } = new LocalizationResourceManager();

        public string this[string key]
        {
            get
            {
                try
                {
                    return resourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
                }
                catch (MissingManifestResourceException)
                {
                    return key;
                }
            }
        }
    }
}
