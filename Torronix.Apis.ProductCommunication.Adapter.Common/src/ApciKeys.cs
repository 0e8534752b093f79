/*
 * Provides ApciPassword as a twenty-element uint array, built anew on every read.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal static class ApciKeys
    {
        public static uint[] ApciPassword => new uint[]
        {
            0u, 0u, 0u, 0u, 0u,
            0u, 0u, 0u, 0u, 0u,
            0u, 0u, 0u, 0u, 0u,
            0u, 0u, 0u, 0u, 0u
        };
    }
}
