/*
 * Data source returning a read-only list of parameter code strings selected by a parameter filter
 * expression.
 */
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;

namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IParameterCodesSource : IDataSource
    {
        ReadOnlyCollection<string> GetParameterCodes(IFilterExpression<IParameterFilter> filter);
    }
}
