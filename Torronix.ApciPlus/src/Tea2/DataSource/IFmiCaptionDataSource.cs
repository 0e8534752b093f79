/*
 * Disposable data source that looks up captions for any number of FMI bytes.
 */
using System;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{    
    public interface IFmiCaptionDataSource: IDataSource, IDisposable
    {
        IFmiCaptionResults GetFmiCaptions(params byte[] fmis);
    }
}
