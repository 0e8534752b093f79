using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    // Parameter code filter for the Iso15765 nodes of a vehicle
    internal class ParametersFilter : IParametersFilter
    {
        private readonly List<string> parameterFilter;

        public ParametersFilter(List<string> parameterFilter)
        {
            this.parameterFilter = parameterFilter;
        }

        /// <summary>
        /// A parameter passes when its code is in the list and it belongs to the MSW and node
        /// families of the vehicle.
        /// </summary>
        public IFilterExpression<IParameterFilter> GetFilter(IVehicle vehicle)
        {
            var mswNodeFamilyFilter = new ParameterMswNodeFamilyFilter();
            mswNodeFamilyFilter.SetMswAndNodeFamiliesFromVehicle(vehicle);

            return FilterExpression<IParameterFilter>.And(mswNodeFamilyFilter, new ParameterCodeFilter(parameterFilter));
        }
    }
}
