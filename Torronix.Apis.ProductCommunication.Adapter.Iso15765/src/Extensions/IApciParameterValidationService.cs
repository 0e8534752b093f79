using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    /// <summary>
    /// Checks a parameter value that is about to be written against the parameter context it was
    /// read in.
    /// </summary>
    internal interface IApciParameterValidationService
    {
        /// <summary>
        /// Returns true when the value is valid; validationResult tells why it is not.
        /// </summary>
        bool IsValid(IValueRecord valueRecord, IParameterContext parameterContext, string parameterCode, out ValidationResult validationResult);
    }
}
