using System.Globalization;
using System.Resources;

namespace BeldaRen.Resources.Languages
{
    /// <summary>
    /// Looks up the texts of the test routine pages by key in the resources
    /// BeldaRen.Resources.Languages.Translation for <see cref="Culture"/> (the current UI culture
    /// when null). A key that has no text there is shown as the key itself.
    /// </summary>
    public static class Translation
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("BeldaRen.Resources.Languages.Translation", typeof(App).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string Message_RecordedEngine => GetString(nameof(Message_RecordedEngine));

        public static string Ok => GetString(nameof(Ok));

        public static string Cancel => GetString(nameof(Cancel));

        public static string Inject1 => GetString(nameof(Inject1));

        public static string Inject2 => GetString(nameof(Inject2));

        public static string Inject3 => GetString(nameof(Inject3));

        public static string Inject4 => GetString(nameof(Inject4));

        public static string Inject5 => GetString(nameof(Inject5));

        public static string Inject6 => GetString(nameof(Inject6));

        public static string No_faults_detected => GetString(nameof(No_faults_detected));

        private static string GetString(string key)
        {
            try
            {
                return resourceManager.GetString(key, Culture ?? CultureInfo.CurrentUICulture) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }
    }
}
