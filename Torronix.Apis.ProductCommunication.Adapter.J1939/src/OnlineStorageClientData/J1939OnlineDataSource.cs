/*
 * Provides a J1939 data source with a fixed description, an empty node caption lookup and a
 * settable Language. A private helper builds the query text for ECU metadata: it lists one ECU
 * input per given source address and appends a language code when Language is set, and asks for
 * each ECU's acronym and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Logging;
using Torronix.ApciPlus.Architecture;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.OnlineStorageClientData
{
    internal class J1939OnlineDataSource : IJ1939OnlineDataSource
    {
        private readonly ILog log;
        private readonly IJ1939ClientAdapter clientAdapter;
        /// <summary>
        /// When set to a non-blank value, the language code is added to the ECU metadata query.
        /// </summary>
        public string Language { get; set; }

        internal J1939OnlineDataSource(ILog log, IJ1939ClientAdapter clientAdapter)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.clientAdapter = clientAdapter ?? throw new ArgumentNullException(nameof(clientAdapter));
        }           

        public string GetDescription()
        {
            return "J1939 Online Data Source";
        }

        public string GetSpnCaption(int spn)
        {
            throw new NotImplementedException();
        }

        public string GetFmiCaption(int fmi)
        {
            throw new NotImplementedException();
        }

        public IReadOnlyDictionary<byte, string> GetNodeCaptions(IEnumerable<byte> sourceAddresses = null)

        {
            // An empty dictionary is returned for any source addresses, including none.
            return new Dictionary<byte, string>(0);
        }

        public IReadOnlyList<string> GetSupportedLanguages()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }

        private string GetNodeCaptionsQuery(IEnumerable<byte> sourceAddresses = null)
        {
            // For addresses {0, 3} this gives "j1939EcuInput: 0, j1939EcuInput: 3"; a null or
            // empty sequence gives an empty list.
            var allSourceAddresses = (sourceAddresses != null && sourceAddresses.Any()) ? string.Join(", ", sourceAddresses.Select(sa => $"j1939EcuInput: {sa}")) : string.Empty;
            // Language "de" adds `, languageCode: "de"` after the addresses; a null or blank
            // Language adds nothing.
            var language = string.IsNullOrWhiteSpace(this.Language) ? string.Empty : ", languageCode: \"" + this.Language + "\"";

            // Doubled braces in the interpolated verbatim string produce literal braces in the
            // query text.
            return $@"query {{
                          listEcuMetadata(
                            ecuList: [{allSourceAddresses}{language}]
                          )
                          {{
                            acronym
                            name
                          }}
                        }}
                      }}";
        }
    }
}
