/*
 * Creates the J1587 software download object behind IJ1587SoftwareDownloadFactory, giving a new
 * J1587SoftwareDownload the connection, fingerprint, named streams, parameter patcher and
 * low-speed override flag on each call; the class keeps no state between calls.
 */
using System.Collections.Generic;
using System.IO;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Communication;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Factories
{
    internal class J1587SoftwareDownloadFactory : IJ1587SoftwareDownloadFactory
    {
        public IJ1587SoftwareDownload CreateSoftwareDownload(IConnection connection, Node node, string fingerPrint,
            IDictionary<string, Stream> streamReferences, IDataSource dataSource, IJ1587ParameterPatcher parameterPatcher, bool shouldOverrideToLowSpeedProgramming)
        {
            return new J1587SoftwareDownload(connection, fingerPrint, streamReferences, parameterPatcher, shouldOverrideToLowSpeedProgramming);
        }
    }
}
