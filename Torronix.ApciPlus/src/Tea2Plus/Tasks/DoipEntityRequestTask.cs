/*
 * Finds the DoIP entities of the vehicle: sends a vehicle identification request over UDP and
 * collects the entities that answer within the timeout, keeping those that pass the filter.
 * Depending on the properties, the entity status and the power mode of each entity are asked for
 * too, within the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.DoIP;
using Torronix.ApciPlus.DoIP.Entities;
using Torronix.ApciPlus.DoIP.Iso13400.Messages;
using Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class DoipEntityRequestTask : Task
    {
        /// <summary>
        /// All handlers take this lock, because the UDP callback, the one-shot timer callback and
        /// Execute can run on different threads and share the entity list, both response
        /// dictionaries, the timer and the result.
        /// </summary>
        private readonly object syncObject = new object();
        private readonly IDoipAdapter adapter;
        private readonly IDoipFilter filter;
        private readonly DoipEntityRequestProperties properties;
        private readonly int timeoutMs;
        private readonly IpVersion ipVersion;
        private readonly IConnection parentConnection;
        private readonly List<IDoipEntity> entities = new List<IDoipEntity>();
        private readonly Dictionary<IPAddress, DoipEntityStatusResponse> statusResponses = new Dictionary<IPAddress, DoipEntityStatusResponse>();
        private readonly Dictionary<IPAddress, DiagnosticPowerModeInformationResponse> powerModeResponses =
            new Dictionary<IPAddress, DiagnosticPowerModeInformationResponse>();
        private Timer timer;
        private DoipEntityResult result;

        /// <summary>
        /// parentConnection is the connection the adapter serves the tester on; ipVersion null
        /// means IPv4.
        /// </summary>
        public DoipEntityRequestTask(IDoipAdapter adapter, IDoipFilter filter, DoipEntityRequestProperties properties, int timeoutMs, int priority,
                                     IpVersion? ipVersion, IConnection parentConnection)
            : base(priority)
        {
            this.adapter = adapter;
            this.filter = filter;
            this.properties = properties;
            this.timeoutMs = timeoutMs;
            this.ipVersion = ipVersion ?? IpVersion.V4;
            this.parentConnection = parentConnection;
            // The tracker gets the timeout scaled by 1000, for example 2000 ms gives 2,000,000, so
            // progress follows the wait until the timer fires.
            ProgressTracker = new TimeProgressTracker((ulong)timeoutMs * 1000);
        }

        public override void Execute()
        {
            lock (syncObject)
            {
                // A non-null timer means the request has already been sent, so a second Execute
                // does not send a second identification request or subscribe the handler twice.
                if (timer != null || IsDone())
                {
                    return;
                }

                Set(TaskState.Busy);
                // The handler is subscribed before the listener starts and the request goes out,
                // so an early answer is not lost.
                adapter.UdpReceived += OnUdpReceived;
                adapter.StartUdpListener(ipVersion);
                adapter.RequestVehicleIdentification(ipVersion);
                // The timer fires once, because its period is Infinite. It is assigned inside the
                // lock, and OnTimeout needs the same lock, so OnTimeout always sees it set.
                timer = new Timer(OnTimeout, null, timeoutMs, Timeout.Infinite);
            }
        }

        private void OnUdpReceived(IDoipAdapter sender, IDoipReceivedMessage message)
        {
            lock (syncObject)
            {
                // Messages that arrive after the timeout are dropped, so the result stays as it
                // was built.
                if (IsDone())
                {
                    return;
                }

                var identification = message.ResponseMessage as VehicleIdentificationResponse;
                if (identification != null)
                {
                    var entity = new DoipEntity(identification, message.IpAddress);
                    // An entity counts once per IP address and logical address, so repeated
                    // identification answers from the same entity add nothing and do not ask for
                    // its status or power mode again.
                    if (IsAccepted(entity) && !entities.Any(e => e.Ip.Equals(entity.Ip) && e.LogicalAddress == entity.LogicalAddress))
                    {
                        entities.Add(entity);
                        if (properties != null && properties.HasFlag(EntityRequestProperty.EntityStatus))
                        {
                            adapter.RequestEntityStatus(entity.Ip);
                        }

                        if (properties != null && properties.HasFlag(EntityRequestProperty.PowerMode))
                        {
                            adapter.RequestPowerMode(entity.Ip);
                        }
                    }
                }
                else if (message.ResponseMessage is DoipEntityStatusResponse status)
                {
                    // Status and power-mode answers are keyed by sender address, and a later
                    // answer from the same address replaces the earlier one.
                    statusResponses[message.IpAddress] = status;
                }
                else if (message.ResponseMessage is DiagnosticPowerModeInformationResponse powerMode)
                {
                    powerModeResponses[message.IpAddress] = powerMode;
                }
            }
        }

        private bool IsAccepted(DoipEntity entity)
        {
            if (filter == null)
            {
                return true;
            }

            switch (filter.FilterType)
            {
                case FilterType.VinFilter:
                    // The VIN filter data is read as ASCII and compared with the entity's VIN. An
                    // entity without a VIN is rejected.
                    return entity.Vin != null && entity.Vin == System.Text.Encoding.ASCII.GetString(filter.FilterData);
                case FilterType.EidFilter:
                    // EIDs are compared by their string forms.
                    return entity.Eid != null && entity.Eid.ToString() == new Eid(filter.FilterData).ToString();
                default:
                    // A filter type that is neither VIN nor EID accepts every entity.
                    return true;
            }
        }

        private void OnTimeout(object state)
        {
            lock (syncObject)
            {
                // The handler is unsubscribed first, so no answer changes the collections after
                // the result is built from them.
                adapter.UdpReceived -= OnUdpReceived;
                timer.Dispose();
                result = new DoipEntityResult(entities, statusResponses, powerModeResponses);
                Set(TaskState.Completed);
            }

            // WakeUp runs outside the lock, after the state has changed to Completed.
            WakeUp();
        }

        /// <summary>
        /// The entities found; null until the task is done.
        /// </summary>
        public DoipEntityResult GetResult()
        {
            return result;
        }

        public override void Dispose()
        {
            adapter.UdpReceived -= OnUdpReceived;
            // The timer is null when Execute never ran.
            timer?.Dispose();
            base.Dispose();
        }
    }
}
