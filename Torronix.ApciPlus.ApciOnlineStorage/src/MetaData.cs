/*
 * Holds request metadata and lazily assigns each instance one fixed correlation id.
 */
using System;

namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public class MetaData : IMetaData
    {
        private string guid;

        public string DatabaseVersion { get; set; }

        public string Architecture { get; set; }

        public string Locale { get; set; }

        public string ApciVersion { get; set; }

        public string CorrelationId
        {
            get
            {
                // The first read stores a new GUID string, and later reads return that same
                // string.
                return guid ?? (guid = Guid.NewGuid().ToString());
            }
        }

        public override string ToString()
        {
            // Joins the values with colons and leaves out Locale; reading CorrelationId here also
            // creates the id if it is not yet set.
            return Architecture + ":" + DatabaseVersion + ":" + ApciVersion + ":" + CorrelationId;
        }
    }
}
