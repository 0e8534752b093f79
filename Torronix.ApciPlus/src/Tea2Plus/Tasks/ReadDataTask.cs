/*
 * Reads the data of a parameter request from the nodes: data identifiers and memory ranges are
 * queued per MSW (AddDataIdentifier, AddRange) before the task first runs. Every node of the
 * vehicle with that MSW is read; nodes are read in parallel, each node's reads one after the
 * other, lowest access level first. Before the reads of an access level above 0 the node's
 * security access for that level is opened with the security data of its MSW (when there is
 * some). Each security access and read is shielded: a node that refuses one read does not stop the
 * others, and what it did not answer is simply missing from the result. With optimizeRanges,
 * overlapping or adjacent memory ranges of a node and level are read together (in pieces of at
 * most MaxReadSize bytes). GetResult gives everything read so far; PopProgressItems what was read
 * since its previous call.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ReadDataTask : ParallelTaskSet
    {
        /// <summary>
        /// The largest memory range read with one request.
        /// </summary>
        internal const uint MaxReadSize = 0x0FF0;

        private readonly IDiagnosticServices appLayer;
        private readonly ushort sa;
        private readonly IVehicle vehicle;
        private readonly bool optimizeRanges;
        private readonly List<ReadItem> items = new List<ReadItem>();
        private readonly Dictionary<Tea2PlusNode, ReadNodeDataResult> results = new Dictionary<Tea2PlusNode, ReadNodeDataResult>();
        private Dictionary<Tea2PlusNode, ReadNodeDataResult> unpopped = new Dictionary<Tea2PlusNode, ReadNodeDataResult>();
        private bool isBuilt;

        public ReadDataTask(IDiagnosticServices appLayer, ushort sa, IVehicle vehicle, bool optimizeRanges, int priority)
            : base(priority)
        {
            this.appLayer = appLayer;
            this.sa = sa;
            this.vehicle = vehicle;
            this.optimizeRanges = optimizeRanges;
        }

        /// <summary>
        /// The security data per MSW that opens the access levels the reads need.
        /// </summary>
        public IDictionary<string, LevelSecurityData> SecurityData { get; set; }

        /// <summary>
        /// Idle until the reads are built on the first run: a set without children counts as completed.
        /// </summary>
        public override TaskState State => isBuilt ? base.State : TaskState.Idle;

        public void AddDataIdentifier(string msw, ushort dataIdentifier, int size, byte accessLevel)
        {
            lock (Lock)
            {
                items.Add(new ReadItem(msw, accessLevel, dataIdentifier, size));
            }
        }

        public void AddRange(string msw, Tea2PlusMemoryRange range, byte accessLevel)
        {
            lock (Lock)
            {
                items.Add(new ReadItem(msw, accessLevel, range));
            }
        }

        public override void Execute()
        {
            lock (Lock)
            {
                if (!isBuilt)
                {
                    isBuilt = true;
                    Build();
                }
            }

            base.Execute();
        }

        /// <summary>
        /// Everything read so far, per node.
        /// </summary>
        public IDictionary<Tea2PlusNode, ReadNodeDataResult> GetResult()
        {
            lock (Lock)
            {
                return results.ToDictionary(r => r.Key, r => Copy(r.Value));
            }
        }

        /// <summary>
        /// What was read since the previous call, per node; null when nothing new was read.
        /// </summary>
        public override object PopProgressItems()
        {
            lock (Lock)
            {
                if (unpopped.Count == 0)
                {
                    return null;
                }

                IDictionary<Tea2PlusNode, ReadNodeDataResult> popped = unpopped;
                unpopped = new Dictionary<Tea2PlusNode, ReadNodeDataResult>();
                return popped;
            }
        }

        private void Build()
        {
            List<Tea2PlusNode> nodes = vehicle?.Nodes.OfType<Tea2PlusNode>().ToList() ?? new List<Tea2PlusNode>();
            foreach (IGrouping<string, ReadItem> mswItems in items.GroupBy(i => i.Msw))
            {
                foreach (Tea2PlusNode node in nodes.Where(n => n.MswPartnumber == mswItems.Key))
                {
                    var nodeTasks = new SequentialTaskSet(Priority);
                    foreach (IGrouping<byte, ReadItem> levelItems in mswItems.GroupBy(i => i.AccessLevel).OrderBy(g => g.Key))
                    {
                        AddSecurityAccess(nodeTasks, node, levelItems.Key);
                        foreach (ushort did in levelItems.Where(i => !i.IsRange).Select(i => i.DataIdentifier).Distinct())
                        {
                            AddDataIdentifierRead(nodeTasks, node, did);
                        }

                        foreach (Tea2PlusMemoryRange range in RangesToRead(levelItems.Where(i => i.IsRange).Select(i => i.Range)))
                        {
                            AddRangeRead(nodeTasks, node, range);
                        }
                    }

                    Add(nodeTasks);
                }
            }
        }

        private void AddSecurityAccess(SequentialTaskSet nodeTasks, Tea2PlusNode node, byte accessLevel)
        {
            LevelSecurityData levels;
            if (accessLevel == 0 || SecurityData == null || node.MswPartnumber == null ||
                !SecurityData.TryGetValue(node.MswPartnumber, out levels) || levels == null || !levels.Contains(accessLevel))
            {
                return;
            }

            SecurityTask security = Helper.CreateSecurityTask(appLayer, sa, node.Id.PhysicalAddress, levels[accessLevel], null, null, Priority, false);
            nodeTasks.Add(new Shield<SecurityTask>(security));
        }

        private void AddDataIdentifierRead(SequentialTaskSet nodeTasks, Tea2PlusNode node, ushort did)
        {
            var read = new ReadDataByIdentifierTask(appLayer, sa, node.Id.PhysicalAddress, TAType.Physical, new[] { did }, Priority);
            nodeTasks.Add(new Shield<ReadDataByIdentifierTask>(read));
            nodeTasks.Add(new Cliff<ReadDataByIdentifierTask>(read, t => StoreDataIdentifier(node, did, t)));
        }

        private void AddRangeRead(SequentialTaskSet nodeTasks, Tea2PlusNode node, Tea2PlusMemoryRange range)
        {
            var read = new ReadMemoryByAddressTask(appLayer, sa, node.Id.PhysicalAddress, range, Priority);
            nodeTasks.Add(new Shield<ReadMemoryByAddressTask>(read));
            nodeTasks.Add(new Cliff<ReadMemoryByAddressTask>(read, t => StoreRange(node, t)));
        }

        /// <summary>
        /// The ranges as they are read: without optimizeRanges each distinct range once; with it,
        /// overlapping or adjacent ranges merged and then cut into pieces of at most MaxReadSize.
        /// A range longer than MaxReadSize is read in pieces either way.
        /// </summary>
        private IEnumerable<Tea2PlusMemoryRange> RangesToRead(IEnumerable<Tea2PlusMemoryRange> ranges)
        {
            List<Tea2PlusMemoryRange> distinct = ranges.Distinct().ToList();
            if (optimizeRanges)
            {
                distinct = Merge(distinct);
            }

            return distinct.SelectMany(Split);
        }

        private static List<Tea2PlusMemoryRange> Merge(List<Tea2PlusMemoryRange> ranges)
        {
            var merged = new List<Tea2PlusMemoryRange>();
            foreach (IGrouping<int, Tea2PlusMemoryRange> area in ranges.GroupBy(r => (r.Tea2PlusMemoryAddress.MemoryIdentifier << 8) | r.Tea2PlusMemoryAddress.AreaId))
            {
                Tea2PlusMemoryRange? current = null;
                foreach (Tea2PlusMemoryRange range in area.OrderBy(r => r.Tea2PlusMemoryAddress.Address))
                {
                    if (current.HasValue &&
                        (ulong)range.Tea2PlusMemoryAddress.Address <= (ulong)current.Value.Tea2PlusMemoryAddress.Address + current.Value.Size)
                    {
                        current = current.Value.Merge(range);
                    }
                    else
                    {
                        if (current.HasValue)
                        {
                            merged.Add(current.Value);
                        }

                        current = range;
                    }
                }

                if (current.HasValue)
                {
                    merged.Add(current.Value);
                }
            }

            return merged;
        }

        private static IEnumerable<Tea2PlusMemoryRange> Split(Tea2PlusMemoryRange range)
        {
            Tea2PlusMemoryAddress start = range.Tea2PlusMemoryAddress;
            if (range.Size <= MaxReadSize)
            {
                yield return range;
                yield break;
            }

            for (uint offset = 0; offset < range.Size; offset += MaxReadSize)
            {
                yield return new Tea2PlusMemoryRange(start.MemoryIdentifier, start.AreaId, start.Address + offset,
                                                     System.Math.Min(MaxReadSize, range.Size - offset));
            }
        }

        private void StoreDataIdentifier(Tea2PlusNode node, ushort did, ReadDataByIdentifierTask task)
        {
            byte[] record = task.State == TaskState.Completed ? task.SinglePositiveConfirm?.DataRecord : null;
            // The data record starts with the identifier the node answered for.
            if (record == null || record.Length < 2 || ((record[0] << 8) | record[1]) != did)
            {
                return;
            }

            byte[] data = record.Skip(2).ToArray();
            lock (Lock)
            {
                GetDataIdentifierResults(results, node)[did] = data;
                GetDataIdentifierResults(unpopped, node)[did] = data;
            }
        }

        private void StoreRange(Tea2PlusNode node, ReadMemoryByAddressTask task)
        {
            if (task.State != TaskState.Completed || task.Data == null)
            {
                return;
            }

            lock (Lock)
            {
                GetRangeResults(results, node)[task.Range] = task.Data;
                GetRangeResults(unpopped, node)[task.Range] = task.Data;
            }
        }

        private static Dictionary<ushort, byte[]> GetDataIdentifierResults(Dictionary<Tea2PlusNode, ReadNodeDataResult> dictionary, Tea2PlusNode node)
        {
            ReadNodeDataResult nodeResult = GetNodeResult(dictionary, node);
            if (nodeResult.DataIdentifierResult == null)
            {
                nodeResult.DataIdentifierResult = new ReadDataIdentifiersTaskResult { Results = new Dictionary<ushort, byte[]>() };
            }

            return nodeResult.DataIdentifierResult.Results;
        }

        private static Dictionary<Tea2PlusMemoryRange, byte[]> GetRangeResults(Dictionary<Tea2PlusNode, ReadNodeDataResult> dictionary, Tea2PlusNode node)
        {
            ReadNodeDataResult nodeResult = GetNodeResult(dictionary, node);
            if (nodeResult.MemoryRangeResult == null)
            {
                nodeResult.MemoryRangeResult = new ReadMemoryRangesTaskResult { Results = new Dictionary<Tea2PlusMemoryRange, byte[]>() };
            }

            return nodeResult.MemoryRangeResult.Results;
        }

        private static ReadNodeDataResult GetNodeResult(Dictionary<Tea2PlusNode, ReadNodeDataResult> dictionary, Tea2PlusNode node)
        {
            ReadNodeDataResult nodeResult;
            if (!dictionary.TryGetValue(node, out nodeResult))
            {
                nodeResult = new ReadNodeDataResult();
                dictionary.Add(node, nodeResult);
            }

            return nodeResult;
        }

        private static ReadNodeDataResult Copy(ReadNodeDataResult result)
        {
            return new ReadNodeDataResult
            {
                DataIdentifierResult = result.DataIdentifierResult == null
                                           ? null
                                           : new ReadDataIdentifiersTaskResult { Results = new Dictionary<ushort, byte[]>(result.DataIdentifierResult.Results) },
                MemoryRangeResult = result.MemoryRangeResult == null
                                        ? null
                                        : new ReadMemoryRangesTaskResult { Results = new Dictionary<Tea2PlusMemoryRange, byte[]>(result.MemoryRangeResult.Results) }
            };
        }

        private sealed class ReadItem
        {
            public ReadItem(string msw, byte accessLevel, ushort dataIdentifier, int size)
            {
                Msw = msw;
                AccessLevel = accessLevel;
                DataIdentifier = dataIdentifier;
                Size = size;
            }

            public ReadItem(string msw, byte accessLevel, Tea2PlusMemoryRange range)
            {
                Msw = msw;
                AccessLevel = accessLevel;
                Range = range;
                IsRange = true;
            }

            public string Msw { get; }

            public byte AccessLevel { get; }

            public bool IsRange { get; }

            public ushort DataIdentifier { get; }

            public int Size { get; }

            public Tea2PlusMemoryRange Range { get; }
        }
    }
}
