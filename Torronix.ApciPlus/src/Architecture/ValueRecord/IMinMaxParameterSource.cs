using System;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Special datasource that can do Min Max calculation within scale and range parameters 
    /// </summary>
    public interface IMinMaxParameterSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Gets Relations from for all parameters.
        /// </summary>                
        /// <param name="filter">The filter expression for the parameters to search for Relations to repeat.</param>
        /// <param name="vehicle">Read parameters in the context of this vehicle</param>
        /// <returns>The relations between parameters</returns> 
        IRelationsResult GetRelations(IFilterExpression<IParameterFilter> filter, IVehicle vehicle);
    }

}
