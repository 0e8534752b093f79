/*
 * Conversions between the ISO 13400 (DoIP) results and the ISO 15765 network layer results.
 */
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal static class Iso13400Utility
    {
        /// <summary>
        /// Ok and TimeoutA keep their meaning; every other DoIP result is an error.
        /// </summary>
        public static Result DoipResultToResult(DoIp_Result result)
        {
            switch (result)
            {
                case DoIp_Result.Ok:
                    return Result.Ok;
                case DoIp_Result.TimeoutA:
                    return Result.TimeoutA;
                default:
                    return Result.Error;
            }
        }
    }
}
