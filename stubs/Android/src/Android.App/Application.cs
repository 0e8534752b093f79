// Stands in for the Android platform API (Android.App.Application).
namespace Android.App
{
    /// <summary>
    /// The running application.
    /// </summary>
    public partial class Application
    {
        private static readonly Android.Content.Context context = new Android.Content.Context();

        /// <summary>
        /// The application-wide context.
        /// </summary>
        public static Android.Content.Context Context
        {
            get { return context; }
        }
    }
}
