using System;

namespace Torronix.Apis.Nams
{
    /// <summary>
    /// Models
    /// </summary>
    public class AdditionalInfo
    {

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Value
        /// </summary>
        public string Value { get; set; }

    }
}
