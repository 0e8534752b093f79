using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Provides parameter presentation data for the parameter
    /// </summary>  
    public interface IParameterPresentationSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Gets presentation for all parameters.
        /// </summary>
        /// <param name="filter">The filter expression on which parameters to return.</param>
        /// <returns>The data.</returns>        
        IList<IParameterPresentation> GetParameterPresentations( IFilterExpression<IParameterFilter> filter);
    }
}
