/*
 * Produces the APCI parameter filter expression for a given vehicle; parameter requests take this
 * interface as their filter.
 */
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    internal interface IParametersFilter
    {
        IFilterExpression<IParameterFilter> GetFilter(IVehicle nodes);
    }
}
