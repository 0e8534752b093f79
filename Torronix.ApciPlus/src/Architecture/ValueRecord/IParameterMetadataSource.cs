using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Provides constant parameter metadata for valuerecord caching.
    /// </summary>
    public interface IParameterMetadataSource : IDataSource, IDisposable
    {

        /// <summary>
        /// Gets metadata for all parameters.
        /// </summary>        
        /// <param name="filter">The filter expression on which parameters to return.</param>
        /// <returns>The data.</returns>

        IList<IParameterMetadata> GetParameterMetadata(IFilterExpression<IParameterFilter> filter);
     
        /// <summary>
        /// Gets metadata for all parameters.
        /// </summary>        
        /// <param name="filter">The filter expression on which parameters to return.</param>
        /// <param name="includeDiagnosticObjectGroups">Include parameters original DiagnosticObjectGroupData in the parameter metadata</param>
        /// <param name="includeTranslatedTexts"> Used on server side. Should be true on client side, since external history classes otherwise use another id </param>
        /// <param name="vehicle">Vehicle context</param>
        /// <returns>The data.</returns>        
        IList<IParameterMetadata> GetParameterMetadata(IFilterExpression<IParameterFilter> filter, bool includeDiagnosticObjectGroups, bool includeTranslatedTexts, IVehicle vehicle);
    }
}
