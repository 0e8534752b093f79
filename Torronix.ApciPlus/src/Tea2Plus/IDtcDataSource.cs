/*
 * Data source giving failure-type captions keyed by byte for an array of DTCs, and a caption for
 * each status byte.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IDtcDataSource : IDataSource
    {
        IDictionary<byte, string> GetDtcFailureTypeCaptions(Dtc[] dtc);
        IDictionary<DtcStatusByte, string> GetDtcStatusCaptions();
    }
}
