/*
 * Condenses raw architecture detection results into per-protocol support flags and analyzers. ISO
 * 15765 results are analyzed first, and the channel that analyzer settles on is handed to the
 * J1939 analyzer. An analyzer that throws is logged and left null, which makes its Supports flag
 * false. J1587 support only records whether any J1587 results exist. Protocols reports the
 * supported set in the fixed order ISO 15765, J1587, J1939.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.ApciPlus.Architecture.Commands;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal class ArchitectureDetectorResponse : ResponseBase
    {
        public ArchitectureDetectorResponse(IArchitectureResults architectureResults, ILog log)
        {
            if (architectureResults == null)
            {
                throw new ArgumentNullException(nameof(architectureResults));
            }

            log.Debug($"Received architecture results in architecture detector response. Found architecture = {architectureResults.FoundAnyArchitecture}");
            // The null-conditional comparison is false for a null list as well as an empty one, so
            // both skip analysis.
            if (architectureResults.Iso15765Results?.Count > 0)
            {
                try
                {
                    Iso15765Result = new Iso15765ArchitectureAnalyzer(architectureResults.Iso15765Results);
                }
                catch (Exception e)
                {
                    log.Warn($"No suitable ISO15765 protocol channel found. {e}");
                }
            }

            if (architectureResults.J1939Results?.Count > 0)
            {
                try
                {
                    // This depends on the ISO 15765 step having run first; with no ISO 15765
                    // analyzer an empty channel array is passed.
                    int[] iso15765Channels = Iso15765Result != null ? new[] {Iso15765Result.Channel} : Array.Empty<int>();
                    J1939Result = new J1939ArchitectureAnalyzer(architectureResults.J1939Results, iso15765Channels);
                }
                catch
                {
                    log.Warn($"No suitable J1939Result protocol channel found.");
                }
            }

            SupportsJ1587 = architectureResults.J1587Results?.Count > 0;
        }

        /// <summary>
        /// A new read-only list is built on each read; for example, ISO 15765 and J1939 support
        /// without J1587 yields [Iso15765, J1939].
        /// </summary>
        public IReadOnlyList<Protocols> Protocols
        {
            get
            {
                var protocols = new List<Protocols>();
                if (SupportsIso15765)
                {
                    protocols.Add(Torronix.Apis.Domain.Products.Protocols.Iso15765);
                }

                if (SupportsJ1587)
                {
                    protocols.Add(Torronix.Apis.Domain.Products.Protocols.J1587);
                }

                if (SupportsJ1939)
                {
                    protocols.Add(Torronix.Apis.Domain.Products.Protocols.J1939);
                }

                return new ReadOnlyCollection<Protocols>(protocols);
            }
        }

        public Exception Error { get; }

        public bool SupportsIso15765 => Iso15765Result != null;
        public bool SupportsJ1587 { get; }
        public bool SupportsJ1939 => J1939Result != null;
        public Iso15765ArchitectureAnalyzer Iso15765Result { get; }
        public J1939ArchitectureAnalyzer J1939Result { get; }
    }
}
