using System;
using System.Collections.Generic;
using System.Linq;
using ApciOnlineStorageClientData;
using Torronix.ApciPlus.ApciOnlineStorage;
using Torronix.ApciPlus.ClientCommunication;
using Torronix.ApciPlus.Architecture.Conditions;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler;
using Torronix.ApciPlus.Serialization;
using Torronix.ApciPlus.Tea2.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;
using Xunit;

namespace BeldaRen.Tests.ApciPlus
{
    public class ArchitectureTests
    {
        /// <summary>
        /// The online storage's side of the wire: decodes each request and answers from a table.
        /// </summary>
        private class OnlineStorage : IClientAdapter
        {
            public readonly List<RequestWrapper> Requests = new List<RequestWrapper>();
            public Func<RequestWrapper, ResponseWrapper> Answer;

            public System.Threading.Tasks.Task<IResponse> SendAndRetrieve(IRequest request)
            {
                var wrapper = SerializationUtility.BuildObjectFromBinary<RequestWrapper>(request.Payload.Bytes);
                Requests.Add(wrapper);
                return System.Threading.Tasks.Task.FromResult<IResponse>(new Response { Bytes = SerializationUtility.BinaryFromObject(Answer(wrapper)) });
            }
        }

        /// <summary>
        /// Answers conditions from a table and, as the parameter context does, refuses a name it does not hold.
        /// </summary>
        private class ParameterValues : IEvaluationContext
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public void Add(IContextVariable variable) => throw new InvalidOperationException();
            public object GetValue(string variable) => Values[variable];
            public bool SetValue(string variable, object value) => throw new InvalidOperationException();
            public object Clone() => this;
        }

        [Fact]
        public void Tea2LookupIsAnsweredFromTheOnlineStorageAndCached()
        {
            var storage = new OnlineStorage
            {
                Answer = request => SerializationUtility.BuildObjectFromBinary<int>(request.Data) == 42
                    ? new ResponseWrapper { Data = SerializationUtility.BinaryFromObject(new Dictionary<byte, double> { { 1, 2.5 } }) }
                    : new ResponseWrapper { ErrorMessage = "unknown enum" }
            };
            var source = new OnlineTea2DataSource(storage);

            Assert.Equal(2.5, source.GetEnumValues(42)[1]);
            Assert.Same(source.GetEnumValues(42), source.GetEnumValues(42));
            Assert.Single(storage.Requests);
            Assert.Equal(RequestType.Tea2GetEnumValues, storage.Requests[0].RequestType);
            Assert.Equal("unknown enum", Assert.Throws<OnlineServerException>(() => source.GetEnumValues(7)).Message);
        }

        [Fact]
        public void EnumCaptionsAskedForACachedCodeTwiceAreReturned()
        {
            var storage = new OnlineStorage
            {
                Answer = request => new ResponseWrapper { Data = SerializationUtility.BinaryFromObject(SerializationUtility.BuildObjectFromBinary<int[]>(request.Data).Distinct().ToDictionary(code => code, code => "Enum " + code)) }
            };
            var source = new OnlineTea2DataSource(storage);

            Assert.Equal("Enum 5", source.GetEnumCaptions(5)[5]);
            var captions = source.GetEnumCaptions(5, 5, 6);

            Assert.Equal(new[] { 5, 6 }, captions.Keys.OrderBy(code => code));
            Assert.Equal("Enum 6", captions[6]);
            Assert.Equal(2, storage.Requests.Count);
        }

        [Fact]
        public void ScalarValueRecordIsDecodedFromBytesAndScaled()
        {
            var formula = new LinearRationalCompuMethodFormula(0.5, 0.0, 10.0, false, "f");
            var record = new Tea2PlusScalarRecord
            {
                PrimitiveDataType = PrimitiveDataType.uInt16,
                CompuMethod = new CompuMethod(formula, formula.GetReverse())
            };

            record.SetData(new byte[] { 0x01, 0x00 }, new DataLayout(true));
            Assert.Equal(138.0, (double)record.DefaultValue);
            record.SetData(new byte[] { 0x01, 0x00 }, new DataLayout(false));
            Assert.Equal(10.5, (double)record.DefaultValue);

            record.DefaultValue = 20.0;
            Assert.Equal(new byte[] { 0x14, 0x00 }, record.GetData(out var layout));
            Assert.False(layout.IsBigEndian);
        }

        [Fact]
        public void ConditionsWithNullDoubleNegationAndNamesHoldingNewAreEvaluated()
        {
            var context = new ParameterValues { Values = { { "count", 2L }, { "isOn", true }, { "renewCount", 2L }, { "newValue", 3L } } };

            Assert.Equal(true, ExpressionParser.Parse("count != null").Evaluate(context, true));
            Assert.Equal(true, ExpressionParser.Parse("count == 2 && !!isOn").Evaluate(context, true));
            Assert.Equal(5L, ExpressionParser.Parse("renewCount + newValue").Evaluate(context, true));
        }

        [Fact]
        public void MatrixRowsTrackAndResetTheChangesOfTheirOwnValues()
        {
            // Two rows of three values in one storage; row 1 starts at slot 3.
            var storage = new DataStorage(6);
            storage.CreateInitialStorage();
            var unit = new Unit("0", new TextPropertyValue("N/A"), new PhysicalDimension("0", new TextPropertyValue("N/A"), true), true);
            var matrix = new MatrixDimension(0, 2, null, new MatrixDimensionLeaf(0, 3, null, new ScalarRecord(0, 100, 1, unit, 0, storage, 0), storage), storage);
            var firstRow = (MatrixDimensionLeaf)matrix[0];
            var secondRow = (MatrixDimensionLeaf)matrix[1];

            ((ScalarRecord)secondRow[0]).DefaultValue = 7;
            Assert.True(secondRow.IsValueChanged);
            Assert.False(firstRow.IsValueChanged);

            ((ScalarRecord)firstRow[2]).DefaultValue = 9;
            secondRow.ResetValueChanged();
            Assert.False(secondRow.IsValueChanged);
            Assert.True(firstRow.IsValueChanged);

            // Row 0 starts at slot 0 of the shared storage; its reset leaves row 1's change.
            ((ScalarRecord)secondRow[1]).DefaultValue = 8;
            firstRow.ResetValueChanged();
            Assert.False(firstRow.IsValueChanged);
            Assert.True(secondRow.IsValueChanged);
        }

        [Fact]
        public void NodeSearchTasksRunInSequenceOverTheNetworkLayer()
        {
            // Node 0x10 answers tester present positively, node 0x11 negatively; others are silent.
            var network = new UdsTests.EcuNetworkLayer
            {
                Answer = (ai, request) => ai.TA == 0x10 ? new byte[] { 0x7E, 0x00 } : ai.TA == 0x11 ? new byte[] { 0x7F, 0x3E, 0x12 } : null
            };
            var services = new DiagnosticServices(network, null);
            var found = new List<ushort>();
            var sequence = new SequentialTaskSet(0);
            foreach (ushort address in new ushort[] { 0x10, 0x11 })
            {
                var task = new FindNodeIdTask(services, 0xF2, address, 0);
                task.NodeAnswerEvent += node => found.Add(address);
                sequence.Add(task);
            }

            using (var driver = new TaskDriver(sequence))
            {
                driver.Execute();
            }

            Assert.Equal(new ushort[] { 0x10, 0x11 }, found);
            Assert.Equal(new byte[] { 0x3E, 0x00 }, network.Requests.First());
            Assert.Equal(TaskState.Completed, sequence.State);
        }
    }
}
