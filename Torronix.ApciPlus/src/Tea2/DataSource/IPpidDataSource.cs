/*
 * Disposable data source returning captions for any number of PPID numbers.
 */
using System;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IPpidDataSource : IDataSource, IDisposable
    {
        IPpidCaptionResults GetPpidCaptions(params short[] ppidNumbers);
    }
}
