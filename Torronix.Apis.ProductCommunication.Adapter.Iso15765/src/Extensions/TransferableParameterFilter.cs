/*
 * Builds the parameter filter applied to an ISO 15765 vehicle. It combines a filter restricted to
 * the vehicle's MSW and node families with a policy filter for the Transferable flag. The two are
 * joined with And, so a parameter must pass both.
 */
using System.Collections.Generic;

using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;


namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    // Default node tranfer filter for an Iso15765 node
    internal class TransferableParameterFilter : IParametersFilter
    {
        public IFilterExpression<IParameterFilter> GetFilter(IVehicle vehicle)
        {
            var mswNodeFamilyFilter = new ParameterMswNodeFamilyFilter();
            // Reads the MSW and node families from the vehicle passed in, so the resulting filter
            // is specific to that vehicle.
            mswNodeFamilyFilter.SetMswAndNodeFamiliesFromVehicle(vehicle);

            var parameterPolicies = new List<ParameterPolicy>()
            {
                new ParameterPolicy(PolicyFlags.Transferable)
            };

            // Built from a single policy that carries only the Transferable flag.
            var policyFilter = new ParameterPolicyFilter(parameterPolicies);

            return FilterExpression<IParameterFilter>.And(mswNodeFamilyFilter, policyFilter);
        }
    }
}
