/*
 * Turns one single-filter expression node into a LINQ predicate expression over the Table type.
 */
using System;
using System.Linq.Expressions;
using Torronix.ApciPlus.Architecture;

namespace Torronix.ApciPlus.Utilities
{
    internal interface IExpressionBuilder<Table, Filter> where Filter : IFilter
    {
        Expression<Func<Table, bool>> GetExpression(ISingleExpression<Filter> filterNode);
    }
}
