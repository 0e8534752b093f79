// Stands in for the Android platform API (Android.Runtime.ResourceIdManager).
namespace Android.Runtime
{
    /// <summary>
    /// Keeps library resource ids in step with the application's. On this host no application
    /// resource table exists, so the ids compiled into the library stay as they are.
    /// </summary>
    public static partial class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
