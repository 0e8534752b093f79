/*
 * Copies the values of domain parameters into the value records of the matching APCI parameters,
 * so the APCI parameters can be written to the vehicle.
 */
using System.Collections.Generic;
using DomainParameters = Torronix.Apis.Domain.Parameters;
using ApciParameter = Torronix.ApciPlus.Architecture.Entities;
using DomainValues = Torronix.Apis.Domain.Parameters.Values;
using ApciValueRecord = Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Parameters
{
    internal interface ISetApciParametersService
    {
        /// <summary>
        /// Sets the value of each APCI parameter from the domain parameter with the same code.
        /// </summary>
        /// <param name="parameterFilter">The domain parameters holding the new values.</param>
        /// <param name="apciParameters">The APCI parameters to update.</param>
        /// <returns>The updated APCI parameters.</returns>
        IEnumerable<ApciParameter.IParameter> SetParametersValue(IEnumerable<DomainParameters.Parameter> parameterFilter, IEnumerable<ApciParameter.IParameter> apciParameters);

        /// <summary>
        /// Sets the APCI value record from the domain value.
        /// </summary>
        /// <param name="domainValue">The domain value.</param>
        /// <param name="apciValue">The APCI value record to update.</param>
        void SetValue(DomainValues.IValue domainValue, ApciValueRecord.IValueRecord apciValue);
    }
}
