/*
 * Fetches parameter properties data from a data source in one task step. Execute turns the
 * requested properties into search flags, queries the source with the current filter and stores
 * the answer; GetResult returns it and reports any failure into the caller's list.
 */
namespace Torronix.ApciPlus.Tea2.Tasks
{
    using System;
    using System.Collections.Generic;
    using Architecture.Commands.ParameterRequest;
    using Tea2.DataSource;
    using Architecture.Tasks;
    using Communication;
    using ApciWrapper;
    using Error;

    class ParameterPropertiesDataTask : Task
    {
        readonly IParameterDataSource dataSource;
        readonly IParameterProperties properties;
        /// <summary>
        /// May be replaced through Filter; Execute uses whatever value it holds at that moment.
        /// </summary>
        IParameterFilter filter;
        IParameterPropertiesData result;

        public ParameterPropertiesDataTask(
            IParameterDataSource dataSource,
            IParameterProperties properties,
            IParameterFilter filter,
            bool abortOnError,
            int priority)
            : base(priority)
        {
            this.dataSource = dataSource;
            this.properties = properties;
            this.filter = filter;
            this.result = null;
            this.ProgressTracker = new BinaryProgressTracker();
        }

        public IParameterFilter Filter
        {
            get
            {
                return this.filter;
            }

            set
            {
                this.filter = value;
            }
        }

        /// <summary>
        /// Adds the task's exception, with no parameter, to the caller's list; returns null when no
        /// result was stored or it is not a ParameterPropertiesData.
        /// </summary>
        public ParameterPropertiesData GetResult(List<ParameterException> exceptions)
        {
            if (this.Exception != null)
            {
                exceptions.Add(new ParameterException(null, this.Exception));
            }

            return this.result as ParameterPropertiesData;
        }

        /// <summary>
        /// Marks the task Completed on success; on failure marks it Failed and rethrows.
        /// </summary>
        public override void Execute()
        {
            SearchProperties properties = this.GetSearchProperties(this.properties);
            try
            {
                result = dataSource.GetParameterPropertiesData(properties, filter);
                this.Set(TaskState.Completed);
            }
            catch
            {
                Set(TaskState.Failed);
                throw;
            }
        }

        /// <summary>
        /// RealValue, RequiredLoggedOnLevel or WriteAccess need the mapping, and Info needs
        /// definition and text; e.g. Info plus WriteAccess gives Mapping|Definition|Text, and none
        /// of them gives no flags.
        /// </summary>
        SearchProperties GetSearchProperties(IParameterProperties parameterProperties)
        {
            byte searchProperties = 0;

            if (parameterProperties.HasFlag(ParameterProperty.RealValue) ||
                parameterProperties.HasFlag(ParameterProperty.RequiredLoggedOnLevel) ||
                parameterProperties.HasFlag(ParameterProperty.WriteAccess))
            {
                searchProperties |= (byte)SearchProperties.Mapping;
            }

            if (parameterProperties.HasFlag(ParameterProperty.Info))
            {
                searchProperties |= (byte)SearchProperties.Definition |
                    (byte)SearchProperties.Text;
            }

            return (SearchProperties)searchProperties;
        }
    }
}
