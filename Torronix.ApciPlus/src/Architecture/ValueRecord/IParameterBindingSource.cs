using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    ///  Describes how to read or write a parameter.
    /// </summary>
    public interface IParameterBindingSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Gets List of Parameter Bindings.
        /// </summary>
        /// <param name="filter">The filter expression on which parameters to return.</param>
        /// <param name="node">The node</param>
        /// <param name="preferredReadAccess">The preferred Read Access</param>
        /// <returns>The list of IParameterBinding.</returns>    
        IList<IParameterBinding> GetParameterBindings(IFilterExpression<IParameterFilter> filter, INode node, ParameterAccessType preferredReadAccess);
        /// <summary>
        /// Gets List of Parameter Bindings.
        /// </summary>
        /// <param name="filter">The filter expression on which parameters to return.</param>
        /// <param name="vehicle">The vehicle</param>
        /// <param name="preferredReadAccess">The preferred Read Access</param>
        /// <returns>The list of IParameterBinding.</returns>        
        IList<IParameterBinding> GetParameterBindings(IFilterExpression<IParameterFilter> filter, IVehicle vehicle, ParameterAccessType preferredReadAccess);
    }
}
