using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Supplies tests for a node from filter expressions. The overloads without a node return
    /// captions even for tests that are not accessible, while the node overloads fall back to
    /// default captions when the requested language is missing. GetDefinitions returns accessible
    /// tests only, and GetBindings returns every test when the filter is null. All results are
    /// keyed by test code string.
    /// </summary>
    public interface IOnVehicleTestDataSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Retrieves all captions for the Tests objects retrieved through GetDefinitions.
        /// This method will return results regardless of whether they are accessible.
        /// </summary>
        /// <param name="filter">The filter specifying which captions to retrieve</param>
        /// <returns></returns>
        IDictionary<string, ITestCaption> GetCaptions(IFilterExpression<ITestFilter> filter);

        /// <summary>
        /// Retrieves captions based on the Node and Filter Expression
        /// Default captions are used whenever the requested language is unavailable for specific caption(s).
        /// </summary>
        /// <param name="filter">The filter specifying which captions to retrieve</param>
        /// <param name="node">The node to retrieve captions for</param>
        /// <returns></returns>
        IDictionary<string, ITestCaption> GetCaptions(IFilterExpression<ITestFilter> filter, INode node);

        /// <summary>
        /// Retrieves a list of tests that are accessible based on the supplied expression
        /// </summary>
        /// <param name="filter">The filter specifying which tests to retrieve</param>
        /// <returns></returns>
        IDictionary<string, ITestDefinition> GetDefinitions(IFilterExpression<ITestFilter> filter);

        /// <summary>
        /// Retrieves a list of tests that are accessible based on the supplied node and expression
        /// </summary>
        /// <param name="node">The node to retrieve tests for</param>
        /// <param name="filter">The filter specifying which tests to retrieve</param>
        /// <returns></returns>
        IDictionary<string, ITestDefinition> GetDefinitions(IFilterExpression<ITestFilter> filter, INode node);

        /// <summary>
        /// Returns test bindings on the supplied node for the supplied filter. 
        /// If given null as a filter, all tests are returned.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        IDictionary<string, ITestBinding> GetBindings(IFilterExpression<ITestFilter> filter, INode node);
    }
}
