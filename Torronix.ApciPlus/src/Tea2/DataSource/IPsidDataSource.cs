/*
 * Disposable source of PSID captions and PSID-FMI pair captions, each scoped to one MID byte.
 */
using System;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{    
    public interface IPsidDataSource : IDataSource, IDisposable
    {
        IPsidCaptionResults GetPsidCaptionsForMid(byte Mid, params short[] psidNumbers);

        IPsidFmiCaptionsResult GetPsidFmiCaptions(byte Mid, params PsidFmiTuple[] psidFmi);
    }
}
