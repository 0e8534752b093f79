// Stands in for the Android platform API (Android.Content.Context).
using Android.Content.Res;

namespace Android.Content
{
    /// <summary>
    /// The application environment: here it only hands out the application's assets.
    /// </summary>
    public partial class Context
    {
        private readonly AssetManager assets = new AssetManager();

        /// <summary>
        /// The assets packaged with the application.
        /// </summary>
        public virtual AssetManager Assets
        {
            get { return assets; }
        }
    }
}
