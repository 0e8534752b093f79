/*
 * Writes parameters into one Tea2Plus node: enters the extended session, opens security access at
 * the highest write access level of the parameters' data identifiers (with the key from the
 * security source of the node's MSW, writing the fingerprint to the application data
 * fingerprint), writes each parameter's data identifier, closes the access and resets the node
 * (key-off reset or hard reset) so that it takes the new values. A parameter that cannot be
 * written is kept with the reason; with abortOnFirstFailure the node's remaining parameters are
 * left unwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Security;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    internal sealed class ParameterWriter
    {
        private static readonly IEnumerable<DataIdentifier> FingerprintDids = new[] { DataIdentifier.applicationDataFingerprint };

        private readonly IDiagnosticServices appLayer;
        private readonly ushort sa;
        private readonly ISecuritySource securitySource;
        private readonly IFingerprint fingerprint;
        private readonly bool keyOffOnReset;
        private readonly int priority;

        public ParameterWriter(IDiagnosticServices appLayer, ushort sa, ISecuritySource securitySource, IFingerprint fingerprint, bool keyOffOnReset, int priority)
        {
            this.appLayer = appLayer;
            this.sa = sa;
            this.securitySource = securitySource;
            this.fingerprint = fingerprint;
            this.keyOffOnReset = keyOffOnReset;
            this.priority = priority;
        }

        /// <summary>
        /// The parameters written into the node.
        /// </summary>
        public List<IParameter> Written { get; } = new List<IParameter>();

        /// <summary>
        /// The parameters that could not be written, with the reason.
        /// </summary>
        public List<ParameterNodeException> Errors { get; } = new List<ParameterNodeException>();

        /// <summary>
        /// How often the node was reset.
        /// </summary>
        public int EcuResets { get; private set; }

        public void Write(INode node, IEnumerable<IParameter> parameters, bool abortOnFirstFailure)
        {
            var nodeId = (ITea2PlusNodeId)node.Id;
            ushort ta = nodeId.PhysicalAddress;
            var writes = new List<KeyValuePair<IParameter, IDIDParameterBinding>>();
            foreach (IParameter parameter in parameters)
            {
                IDIDParameterBinding binding = GetBinding(parameter, nodeId);
                if (binding == null)
                {
                    Errors.Add(new ParameterNodeException(parameter.Id, nodeId, new InvalidOperationException($"Parameter {parameter.Id} has no data identifier in node {nodeId}.")));
                }
                else
                {
                    writes.Add(new KeyValuePair<IParameter, IDIDParameterBinding>(parameter, binding));
                }
            }

            if (writes.Count == 0)
            {
                return;
            }

            byte accessLevel = writes.Max(w => w.Value.ReadWriteAccessLevel);
            try
            {
                CommandTasks.Run(new CoordinatedSessionControlTask(appLayer, sa, ta, TAType.Physical, false, SessionType.ExtendedDiagnosticSession, priority));
                if (accessLevel != 0)
                {
                    CommandTasks.Run(CreateSecurityTask(node, ta, accessLevel, SecurityMode.Enter));
                }
            }
            catch (Exception e)
            {
                Errors.AddRange(writes.Select(w => new ParameterNodeException(w.Key.Id, nodeId, e)));
                return;
            }

            foreach (KeyValuePair<IParameter, IDIDParameterBinding> write in writes)
            {
                try
                {
                    byte[] data = ((ITea2PlusParameter)write.Key).GetRawWriteData(ParameterAccessType.Did);
                    CommandTasks.Run(new WriteDataByIdentifierTask(appLayer, sa, ta, TAType.Physical, false, write.Value.DataIdentifier, data, priority));
                    Written.Add(write.Key);
                }
                catch (Exception e)
                {
                    Errors.Add(new ParameterNodeException(write.Key.Id, nodeId, e));
                    if (abortOnFirstFailure)
                    {
                        break;
                    }
                }
            }

            if (accessLevel != 0)
            {
                CommandTasks.Run(CreateSecurityTask(node, ta, accessLevel, SecurityMode.Leave));
            }

            if (Written.Count > 0)
            {
                var resetType = keyOffOnReset ? ECUResetSubfunction.KeyOffOnReset : ECUResetSubfunction.HardReset;
                var maximumResetTimes = (node as Tea2PlusNode)?.MaximumResetTimes ?? new MaximumResetTimes();
                CommandTasks.Run(new EcuResetTask(appLayer, sa, ta, TAType.Physical, false, (byte)resetType, maximumResetTimes, priority));
                EcuResets++;
            }
        }

        /// <summary>
        /// The data identifier binding of a parameter in a node (else its first binding).
        /// </summary>
        internal static IDIDParameterBinding GetBinding(IParameter parameter, ITea2PlusNodeId nodeId)
        {
            var parameterEx = parameter as IParameterEx;
            IParameterBinding binding = null;
            if (parameterEx?.SourceNodesAndBindings != null && parameterEx.SourceNodesAndBindings.ContainsKey(nodeId))
            {
                binding = parameterEx.SourceNodesAndBindings[nodeId];
            }

            return (binding ?? parameterEx?.ParameterBinding)?.GetDIDBinding();
        }

        private CoordinatedSecurityControlTask CreateSecurityTask(INode node, ushort ta, byte accessLevel, SecurityMode mode)
        {
            return new CoordinatedSecurityControlTask(mode == SecurityMode.Enter ? GetSecurityData(node, accessLevel) : null,
                                                      appLayer, sa, ta, TAType.Physical, false, accessLevel, mode, fingerprint, FingerprintDids, priority);
        }

        private ISecurityData GetSecurityData(INode node, byte accessLevel)
        {
            string msw = node.MswPartnumber;
            IDictionary<string, LevelSecurityData> securityData = msw != null ? securitySource?.GetSecurityData(new[] { msw }) : null;
            if (securityData == null || !securityData.ContainsKey(msw) || !securityData[msw].Contains(accessLevel))
            {
                throw new SecurityDataMissingException(AccessOperation.WriteDid, 0, accessLevel, msw, node.Id);
            }

            return securityData[msw][accessLevel];
        }
    }
}
