/*
 * Takes over (or gives back) the control of an input or output of one node (or all nodes,
 * functionally) and keeps the control status record it answers with.
 */
using System;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using InputOutputControlByIdentifier = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.InputOutputControlByIdentifier;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class InputOutputControlTask : ServiceTask
    {
        private readonly ushort identifier;
        private readonly ControlAction controlAction;
        private readonly byte[] data;

        /// <summary>
        /// The positive response is never suppressed, because its confirmation carries the control
        /// status record that HandleConfirm keeps.
        /// </summary>
        public InputOutputControlTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, ushort identifier, ControlAction controlAction, byte[] data, int priority)
            : base(appLayer, sa, ta, taType, false, priority)
        {
            this.identifier = identifier;
            this.controlAction = controlAction;
            this.data = data;
        }

        /// <summary>
        /// This stays null until a confirmation of the input/output control service arrives.
        /// </summary>
        public byte[] ControlStatusRecord { get; private set; }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.InputOutputControlByIdentifier;
        }

        protected override void SendRequest(IServiceBase service)
        {
            ((IInputOutputControlByIdentifier)service).Request(new InputOutputControlByIdentifier.RequestParams
            {
                AddressInfo = AddressInfo,
                DataIdentifier = identifier,
                InputOutputControlParameter = ToInputOutputControl(controlAction),
                ControlState = data
            });
        }

        /// <summary>
        /// A confirmation of another type returns false and leaves ControlStatusRecord as it was. A
        /// matching one replaces the record with the node's answer.
        /// </summary>
        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as InputOutputControlByIdentifier.ConfirmParams;
            if (confirm == null)
            {
                return false;
            }

            ControlStatusRecord = confirm.ControlStatusRecord;
            return true;
        }

        /// <summary>
        /// Each control action maps to exactly one ISO 14229 input/output control parameter.
        /// Return-control-to-node maps to returnControlToEcu.
        /// </summary>
        private static InputOutputControl ToInputOutputControl(ControlAction action)
        {
            switch (action)
            {
                case ControlAction.ReturnControlToNode:
                    return InputOutputControl.returnControlToEcu;
                case ControlAction.ResetToDefault:
                    return InputOutputControl.resetToDefault;
                case ControlAction.FreezeCurrentState:
                    return InputOutputControl.freezeCurrentState;
                case ControlAction.ShortTermAdjustment:
                    return InputOutputControl.shortTermAdjustment;
                default:
                    // Any other action throws here, inside SendRequest, before the request is
                    // built, so nothing is sent for it.
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }
        }
    }
}
