/*
 * Declares the factory that creates one TEA2 unit's software download from a connection, node,
 * fingerprint, named streams, a data source and a parameter patcher. A flag asks for low-speed
 * programming.
 */
using System.Collections.Generic;
using System.IO;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Communication;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Factories
{
    /// <summary>
    /// Creates the software download of one TEA2 unit.
    /// </summary>
    internal interface IJ1587SoftwareDownloadFactory
    {
        IJ1587SoftwareDownload CreateSoftwareDownload(IConnection connection, Node node, string fingerPrint,
            IDictionary<string, Stream> streamReferences, IDataSource dataSource, IJ1587ParameterPatcher parameterPatcher, bool shouldOverrideToLowSpeedProgramming);
    }
}
