using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.OnlineStorageClientData
{
    /// <summary>
    /// Data source of J1939 captions: SPN and FMI texts and node names by source address.
    /// </summary>
    public interface IJ1939OnlineDataSource : IDataSource
    {
        string GetSpnCaption(int spn);

        string GetFmiCaption(int fmi);

        IReadOnlyDictionary<byte, string> GetNodeCaptions(IEnumerable<byte> sourceAddresses = null);
    }
}
