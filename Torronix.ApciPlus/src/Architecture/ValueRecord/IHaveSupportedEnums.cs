using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// The idea with the MapSupportedEnums is to be able to reduce data size over d-server - client interface during parameter reading.
    ///  When reading array, matrix or other complex parameters. The normal structured of the inner data is returned from the d-server. 
    /// The addition that is coming from this interface implementation is that the host can tell the diagnostic server which enums that it supports, and if enums are  read and found in the list of sent enums 
    /// only the enum value is sent over the IPC , the d-server also have the complete list of values and captions for those enums 
    /// supported from the host so in the case an enum not is found in the supported enum list the d-server can then also send complete the enum full information with value and caption if the read enum is different enough.
    /// </summary>
    /// <remarks>
    /// The behavior of the entire solution can be switched on/off on server and client. 
    /// In the case that all partners are being switched of then everything is working as before. To simplify the solution only arrays are supported at this time 
    /// </remarks>
    internal interface IHaveSupportedEnums
    {
        /// <summary>
        /// Supported enums, keyed by string with a list of strings per key, used to reduce the enum
        /// data sent when reading arrays.
        /// </summary>
        Dictionary<string, List<string>> SupportedEnums { get; }
    }
}
