using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.ISO15765
{
    /// <summary>
    /// Provides the routine result for ISO15765 products.
    /// </summary>
    public class Iso15765RoutineResponse : RoutineResponseBase
    {
        /// <summary>
        /// The status byte is passed through untouched; its meaning depends on the product.
        /// </summary>
        public Iso15765RoutineResponse(IValue routineOutput, byte statusByte)
        {
            // Both properties have public setters, so a consumer can overwrite them after
            // construction.
            RoutineOutput = routineOutput;
            StatusByte = statusByte;
        }

        /// <summary>
        /// Provides the routine output.
        /// </summary>
        /// <value>Routine output in normal domain.</value>
        public IValue RoutineOutput { get; set; }

        /// <summary>
        /// Provides the routine status byte.
        /// </summary>
        /// <value>Byte value representing the routine current status.</value>
        public byte StatusByte { get; set; }
    }
}
