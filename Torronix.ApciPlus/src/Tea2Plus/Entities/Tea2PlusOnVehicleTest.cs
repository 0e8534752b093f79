/*
 * An on-vehicle test (an ISO 14229 routine) as a Tea2Plus node runs it: its definition (execution
 * type, input/output records, texts) joined with its binding in the node's MSW (routine
 * identifier, byte order, access level, estimated time). The statuses a node may answer are
 * "completed normally" (0x00), "stopped before completed" (0x01) and the ECU-specific statuses the
 * definition names. Captions come from the definition or from a test caption (Fill).
 * OnVehicleTestId identifies a test by its code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class OnVehicleTestId : IOnVehicleTestId, IEquatable<OnVehicleTestId>
    {
        public OnVehicleTestId(string code)
        {
            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            Code = code;
        }

        public string Code { get; }

        public bool Equals(OnVehicleTestId other)
        {
            return other != null && string.Equals(Code, other.Code, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            var other = obj as IOnVehicleTestId;
            return other != null && string.Equals(Code, other.Code, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }

        public override string ToString()
        {
            return Code;
        }
    }

    public class Tea2PlusOnVehicleTest : IOnVehicleTestDefinition
    {
        private readonly ITestDefinition definition;
        private ITestCaption caption;

        public Tea2PlusOnVehicleTest(ITestDefinition definition, ITestBinding binding)
            : this(definition, binding, null)
        {
        }

        public Tea2PlusOnVehicleTest(ITestDefinition definition, ITestBinding binding, ITestCaption caption)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            if (binding == null)
            {
                throw new ArgumentNullException(nameof(binding));
            }

            this.definition = definition;
            this.caption = caption;
            Binding = binding;
            Id = new OnVehicleTestId(definition.TestCode);
            var statuses = new List<byte> { (byte)TestExecutionStatus.CompletedNormally, (byte)TestExecutionStatus.StoppedBeforeCompleted };
            if (definition.EcuSpecificExecutionStatusValues != null)
            {
                statuses.AddRange(definition.EcuSpecificExecutionStatusValues.Keys);
            }

            ValidExecutionStatusList = statuses.Distinct().ToArray();
        }

        /// <summary>
        /// Where and how the node runs the test.
        /// </summary>
        public ITestBinding Binding { get; }

        public ITestDefinition Definition => definition;

        public IOnVehicleTestId Id { get; }

        public ExecutionType ExecutionType => definition.ExecutionType;

        public byte[] ValidExecutionStatusList { get; }

        public IValueRecord Input => definition.InputDataDefinition;

        public IValueRecord Output => definition.OutputDataDefinition;

        public IValueRecord AsyncStartOutput => definition.AsyncOutputDataDefinition;

        public string Caption => (caption?.Caption ?? definition.Caption)?.ToString();

        public string Description => (caption?.Description ?? definition.Definition)?.ToString();

        public bool IsAutomaticStop => definition.IsAutomaticStop;

        /// <summary>
        /// Captions of the ECU specific execution statuses; set by the GUI, never by Apci.
        /// </summary>
        public Dictionary<byte, string> EcuSpecificExecutionStatusCaption { get; } = new Dictionary<byte, string>();

        public bool AreTextsTranslated => definition.AreTextsTranslated;

        /// <summary>
        /// Takes the caption, description and status captions of a test caption of this test.
        /// </summary>
        public void Fill(ITestCaption testCaption)
        {
            if (testCaption == null || !string.Equals(testCaption.TestCode, definition.TestCode, StringComparison.Ordinal))
            {
                return;
            }

            caption = testCaption;
        }

        public override string ToString()
        {
            return string.Format("{0} (routine 0x{1:X4} in {2})", Id, Binding.Rid, Binding.Msw);
        }
    }
}
