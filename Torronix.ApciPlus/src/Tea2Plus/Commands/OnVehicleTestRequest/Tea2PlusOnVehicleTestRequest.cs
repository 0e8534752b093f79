/*
 * The Tea2Plus on-vehicle test request: looks up in the test data source the tests of the node
 * that the filter selects, with the bindings (routine identifier, access level ...) and the
 * translated captions when the properties ask for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;

namespace Torronix.ApciPlus.Tea2Plus.Commands.OnVehicleTestRequest
{
    /// <summary>
    /// Only the data source is queried and no connection is used. The filter and node pick the
    /// tests, and the properties decide whether bindings and captions are fetched too.
    /// </summary>
    public class Tea2PlusOnVehicleTestRequest : IOnVehicleTestRequest
    {
        private readonly CommandThread thread = new CommandThread("Tea2Plus on-vehicle test request");
        private INode node;

        public Tea2PlusOnVehicleTestRequest()
        {
            Priority = CommandThread.LowestPriority;
            // The default asks for every property. Run also falls back to All when Properties is
            // set to null.
            Properties = new Tea2PlusTestProperties(TestProperty.All);
        }

        public int Priority { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IFilterExpression<ITestFilter> Filter { get; set; }

        public ITestProperties Properties { get; set; }

        public event TestRequestAsyncCompletedEvent AsyncOpCompleted;

        public event TestRequestProgressChangedEvent ProgressChanged;

        public void SetNode(INode node)
        {
            this.node = node;
        }

        public IOnVehicleTestRequestResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new TestRequestAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IOnVehicleTestRequestResults Run(object userState)
        {
            // Only the first IOnVehicleTestDataSource is used. The source is checked before the
            // node, so a missing source is reported first.
            var source = DataSources.OfType<IOnVehicleTestDataSource>().FirstOrDefault();
            if (source == null)
            {
                throw new InvalidOperationException("The on-vehicle test request has no test data source.");
            }

            if (node == null)
            {
                throw new InvalidOperationException("The on-vehicle test request has no node.");
            }

            ITestProperties properties = Properties ?? new Tea2PlusTestProperties(TestProperty.All);
            // A null Filter becomes FilterExpression True(), so the source always receives an
            // expression.
            IFilterExpression<ITestFilter> filter = Filter ?? FilterExpression<ITestFilter>.True();
            // A null answer from the source becomes an empty dictionary, giving empty results
            // instead of an exception.
            IDictionary<string, ITestDefinition> definitions = source.GetDefinitions(filter, node) ?? new Dictionary<string, ITestDefinition>();
            // Bindings and captions are fetched only when their flags are set. Otherwise the
            // dictionaries stay null and the lookups below are skipped.
            IDictionary<string, ITestBinding> bindings = properties.HasFlag(TestProperty.Binding) ? source.GetBindings(filter, node) : null;
            IDictionary<string, ITestCaption> captions = properties.HasFlag(TestProperty.TranslatedTexts) ? source.GetCaptions(filter, node) : null;

            var tests = new List<IOnVehicleTestDefinition>();
            foreach (KeyValuePair<string, ITestDefinition> definition in definitions)
            {
                ITestBinding binding = null;
                ITestCaption caption = null;
                // A definition with no matching key keeps a null binding or caption. Tests follow
                // the enumeration order of the definitions dictionary.
                bindings?.TryGetValue(definition.Key, out binding);
                captions?.TryGetValue(definition.Key, out caption);
                tests.Add(new Tea2PlusOnVehicleTest(definition.Value, binding, caption));
            }

            // A single report at 100 carries every test found.
            ProgressChanged?.Invoke(this, new TestRequestProgressChangedArgs(tests, 100, userState));
            return new OnVehicleTestRequestResults(tests);
        }
    }
}
