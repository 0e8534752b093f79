using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{

    /// <summary>
    /// Provides the database DID information.
    /// </summary>
    public interface IParameterDidInfoSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Gets A list of DID infos.        
        /// </summary>
        /// <remarks>
        /// The returned list is not guaranteed to be sorted.
        /// </remarks>
        /// <param name="filter">The filter expression on which parameters to read DID Info.</param>        
        /// <returns>The data.</returns>
        IList<IParameterDidInfo> GetDidInfo(IParameterFilter filter);
    }
}
