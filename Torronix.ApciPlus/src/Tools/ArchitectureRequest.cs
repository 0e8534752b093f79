/*
 * Finds out which vehicle buses an adapter reaches and how: on every CAN channel, ISO 15765 at
 * 500 kbit/s (and 250 kbit/s with auto-baud) by a functional tester present on each CAN identifier
 * base (the nodes that answer tell the base is used), J1939 at 250 and 500 kbit/s by listening for
 * traffic, and J1587 by listening for traffic. The channels and J1587 are checked one after the
 * other, or at the same time with ParallelExecution. Each check opens its own connection and
 * closes it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.GenericRp1210;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Rp1210;
using Torronix.ApciPlus.Tea2Plus;
using Torronix.ApciPlus.Tea2Plus.Commands;
using Torronix.ApciPlus.Tea2Plus.Tasks;

namespace Torronix.ApciPlus.Tools
{
    public class ArchitectureRequest : IArchitectureRequest
    {
        private const uint Speed250K = 250000;
        private const uint Speed500K = 500000;
        private const int ListenTimeMs = 2000;
        private const int ReadIntervalMs = 20;
        private const byte EngineMid = 128;
        private const byte EngineSourceAddress = 0;

        private static readonly DoubleLog log = new DoubleLog(typeof(ArchitectureRequest));
        private readonly IAdapter adapter;
        private readonly CommandThread thread = new CommandThread("Architecture request");

        public ArchitectureRequest(IAdapter adapter)
        {
            this.adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
            Priority = CommandThread.LowestPriority;
            CanIds = new List<uint> { (uint)TorronixCanIdMask.ExternalBus, (uint)TorronixCanIdMask.InternalBus };
            AutoBaude = true;
        }

        public int Priority { get; set; }

        /// <summary>
        /// The CAN identifier bases on which ISO 15765 nodes are looked for.
        /// </summary>
        public IList<uint> CanIds { get; set; }

        public bool ParallelExecution { get; set; }

        /// <summary>
        /// ISO 15765 is looked for at both 500 and 250 kbit/s (else at the first speed only).
        /// </summary>
        public bool AutoBaude { get; set; }

        public ArchitectureRequestProperties Properties { get; set; }

        public event ArchitectureRequestAsyncCompletedEvent AsyncOpCompleted;

        public event ArchitectureRequestProgressChangedEvent ProgressChanged;

        public IArchitectureResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object state = null)
        {
            thread.Start(() => Run(state),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new ArchitectureRequestAsyncCompletedArgs(results, error, cancelled, state)));
        }

        public void CancelAsync()
        {
            thread.Cancel();
        }

        private IArchitectureResults Run(object state)
        {
            var results = new ArchitectureResults();
            var found = new List<IProtocol>();
            var checks = new List<Action>();
            // The checks of one CAN channel run one after the other: each sets the channel's bus
            // speed.
            foreach (int channel in Channels(Iso15765NetworkLayer.Protocol).Union(Channels(SaeJ1939.Protocol)))
            {
                checks.Add(() =>
                {
                    Attempt(() => Add(results.Iso15765Results, CheckIso15765(channel), found, Iso15765NetworkLayer.Protocol));
                    Attempt(() => Add(results.J1939Results, CheckJ1939(channel), found, SaeJ1939.Protocol));
                });
            }

            checks.Add(() => Attempt(() => Add(results.J1587Results, CheckJ1587(), found, SaeJ1587.Protocol)));

            int done = 0;
            Action<Action> runCheck = check =>
            {
                if (thread.IsCancelRequested)
                {
                    return;
                }

                check();
                int percentage = Interlocked.Increment(ref done) * 100 / checks.Count;
                List<IProtocol> architectures;
                lock (found)
                {
                    architectures = found.ToList();
                }

                ProgressChanged?.Invoke(this, new ArchitectureRequestProgressChangeArgs(architectures, percentage, state));
            };

            if (ParallelExecution)
            {
                var threads = checks.Select(check => new Thread(() => runCheck(check)) { IsBackground = true, Name = "Architecture check" }).ToList();
                threads.ForEach(t => t.Start());
                threads.ForEach(t => t.Join());
            }
            else
            {
                checks.ForEach(runCheck);
            }

            return results;
        }

        /// <summary>
        /// A check that fails (no adapter answer, a bus speed the adapter refuses ...) finds
        /// nothing; the other checks go on.
        /// </summary>
        private void Attempt(Action check)
        {
            if (thread.IsCancelRequested)
            {
                return;
            }

            try
            {
                check();
            }
            catch (Exception e)
            {
                log.Both.Error(e);
            }
        }

        private static void Add<T>(List<T> list, T result, List<IProtocol> found, IProtocol protocol)
            where T : class
        {
            if (result == null)
            {
                return;
            }

            lock (found)
            {
                list.Add(result);
                found.Add(protocol);
            }
        }

        private IEnumerable<int> Channels(IProtocol protocol)
        {
            int count = (adapter as Rp1210Adapter)?.GetNumberOfChannels(protocol) ?? 1;
            return Enumerable.Range(1, Math.Max(count, 1));
        }

        private IEnumerable<uint> Iso15765Speeds()
        {
            uint[] speeds = Properties == ArchitectureRequestProperties.Try250KFirst
                                ? new[] { Speed250K, Speed500K }
                                : new[] { Speed500K, Speed250K };
            return AutoBaude ? speeds : speeds.Take(1);
        }

        /// <summary>
        /// The first speed on the channel at which nodes answer, with the CAN identifier bases
        /// they answer on; null when none answers.
        /// </summary>
        private IIso15765Result CheckIso15765(int channel)
        {
            foreach (uint speed in Iso15765Speeds())
            {
                using (IConnection connection = Connect(Iso15765NetworkLayer.Protocol, Iso15765NetworkLayer.Protocol, speed, channel))
                {
                    var canIdResults = new List<ICanIdResult>();
                    foreach (uint canId in CanIds)
                    {
                        Connector.SetTorronixCanIdMask((TorronixCanIdMask)canId, connection);
                        var findNodes = new FindNodesTask(CommandTasks.GetAppLayer(connection), CommandTasks.GetTesterAddress(connection), Priority);
                        CommandTasks.Run(findNodes);
                        if (findNodes.GetResult().Any())
                        {
                            canIdResults.Add(new CanIdResult(canId));
                        }
                    }

                    if (canIdResults.Count > 0)
                    {
                        return new Iso15765Result(canIdResults, speed, channel);
                    }
                }
            }

            return null;
        }

        private IJ1939Result CheckJ1939(int channel)
        {
            foreach (uint speed in new[] { Speed250K, Speed500K })
            {
                // RP1210 J1939 message: time stamp (4), PGN (3), how/priority (1), source address.
                if (Listen(SaeJ1939.Protocol, speed, channel, message => message.Length > 8, message => message[8] == EngineSourceAddress))
                {
                    return new J1939Result(speed, channel);
                }
            }

            return null;
        }

        private IJ1587Result CheckJ1587()
        {
            IAdapterSettings defaults = adapter.GetDefaultAdapterSettings(SaeJ1587.Protocol);
            // RP1210 J1708 message: time stamp (4), MID.
            return Listen(SaeJ1587.Protocol, defaults.BusSpeed, defaults.Channel, message => message.Length > 4, message => message[4] == EngineMid)
                       ? new J1587Result()
                       : null;
        }

        /// <summary>
        /// Listens on the bus for a while; true when a message is heard (with EngineCheck, a
        /// message of the engine control unit).
        /// </summary>
        private bool Listen(IProtocol protocol, uint speed, int? channel, Func<byte[], bool> isMessage, Func<byte[], bool> isEngine)
        {
            using (IConnection connection = Connect(protocol, protocol, speed, channel, true))
            {
                var carrier = (IRp1210Connection)connection.Info.Carrier;
                var buffer = new byte[4096];
                var stopwatch = Stopwatch.StartNew();
                while (stopwatch.ElapsedMilliseconds < ListenTimeMs && !thread.IsCancelRequested)
                {
                    int length = carrier.ReadMessage(buffer, buffer.Length, 0);
                    if (length > 0)
                    {
                        byte[] message = buffer.Take(length).ToArray();
                        if (isMessage(message) && (Properties != ArchitectureRequestProperties.EngineCheck || isEngine(message)))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        Thread.Sleep(ReadIntervalMs);
                    }
                }
            }

            return false;
        }

        private IConnection Connect(IProtocol protocol, IProtocol settingsProtocol, uint speed, int? channel, bool passAllMessages = false)
        {
            var settings = (IAdapterSettings)adapter.GetDefaultAdapterSettings(settingsProtocol).Clone();
            settings.BusSpeed = speed;
            settings.Channel = channel;
            if (passAllMessages && settings is Rp1210AdapterSettingsBase rp1210Settings)
            {
                rp1210Settings.SetAllFiltersToPass = true;
            }

            // A communication settings copy of its own, so that the CAN identifier bases set while
            // looking for ISO 15765 nodes stay with this connection.
            var communicationSettings = (ICommunicationSettings)adapter.GetDefaultCommunicationSettings(protocol).Clone();
            IConnection connection = adapter.Connect(new ConnectionSettings(settings, communicationSettings));
            if (passAllMessages)
            {
                connection.ApplySettings();
            }

            return connection;
        }
    }

    /// <summary>
    /// The end of an architecture request.
    /// </summary>
    public class ArchitectureRequestAsyncCompletedArgs : IArchitectureRequestAsyncCompletedArgs
    {
        internal ArchitectureRequestAsyncCompletedArgs(IArchitectureResults results, Exception error, bool cancelled, object userState)
        {
            ArchitectureResults = results;
            Error = error;
            Cancelled = cancelled;
            UserState = userState;
        }

        public bool Cancelled { get; }

        public Exception Error { get; }

        public object UserState { get; }

        public IArchitectureResults ArchitectureResults { get; set; }
    }

    /// <summary>
    /// The progress of an architecture request: the protocols found so far.
    /// </summary>
    public class ArchitectureRequestProgressChangeArgs : IArchitectureRequestProgressChangeArgs
    {
        internal ArchitectureRequestProgressChangeArgs(IList<IProtocol> architectures, int progressPercentage, object userState)
        {
            Architectures = architectures;
            ProgressPercentage = progressPercentage;
            UserState = userState;
        }

        public IList<IProtocol> Architectures { get; }

        public int ProgressPercentage { get; }

        public object UserState { get; }
    }
}
