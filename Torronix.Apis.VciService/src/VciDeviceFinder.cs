namespace Torronix.Apis.VciService
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading;
    using Torronix.Apis.Logging;
    using Torronix.Apis.VciService.Exceptions;
    using Torronix.Apis.VciService.Interfaces;
    using Torronix.Apis.VciService.Model;
    using Torronix.Apis.VciService.SlpParser;

    public class VciDeviceFinder : IVciDeviceFinder
    {
        private const int UdpClientPort = 10427;             // Any port > 10000 for non-admin on Win10 should work. If < 10000 use sudo
        private const int QueueBound = 1000;                 // Max number of simultaneously tracked UDP client events
        private const int SamplingFrequency = 2000;          // Event sampling frequency in ms
        private const int AnnouncementTtl = 2000;            // Max announcement age in sampling queue in ms
        private const int GetAllDevicesWaitMs = 100;         // How long GetAllDevices method will wait for new announcements from queue in ms
        private const int GetAllDevicesWaitMaxMs = 3000;     // Max wait for GetAllDevices method in ms. If reached, will publish partial list of devices

        private static readonly IPAddress UdpClientMulticastAddress = IPAddress.Parse("239.255.255.253");
        private static readonly string[] UdpClientMulticastInterfaces = new[] { "en0", "en", "wlan0", "wlan", "swlan0", "swlan" };   // All possible WLAN interface names for tested environments: WiFi on MacOS, WiFi and mobile hotspot on Win10
        private readonly ILog log;
        private readonly object objLock = new object();

        private UdpClient udpClient;
        private IDisposable udpClientReceiveSubscription;

        private List<Nic> multicastReceivers = new List<Nic> { };   // List of multicast receivers. We use IP 239.255.255.253 (per specification) and connect to all
                                                                    // up interfaces available on machine, that are either of wireless type or match UdpClientMulticastInterfaces
        private readonly ConcurrentQueue<VciDevice> announcementsQueue = new ConcurrentQueue<VciDevice> { };    // Holds data received from VCI devices over UDP client
        private IDisposable announcementsSubscription;
        private List<IVciDevice> connectedDevices = new List<IVciDevice> { };                                   // Holds last GetAllDevices call result for change detection
        private List<IObserver<DeviceEvent>> allObservers = new List<IObserver<DeviceEvent>> { };               // Holds all observers that subscribed to device events
        private List<IObserver<DeviceEvent>> newObservers = new List<IObserver<DeviceEvent>> { };               // Holds only NEW observers that subscribed to device events and havn't received notifications
        private readonly ISlpParser slpParser;

        private bool getConnectedDevicesMayFinish = false; // Stop (delay) GetConnectedDevices call only if there are no new announcements from VCI devices
        private int pendingGetConnectedDevicesCalls = 0;   // Number of GetConnectedDevices calls currently relying on the announcements subscription
        private Exception fatalException = null; // Hold info about any fatal error that occurs within managed announcements subscription and will publish it to all subscribers

        public VciDeviceFinder(ISlpParser slpParser, ILog log)
        {
            this.slpParser = slpParser ?? throw new ArgumentNullException(nameof(slpParser));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public IDisposable Subscribe(IObserver<DeviceEvent> observer)
        {
            lock (this.objLock)
            {
                // fatalException is never cleared, so once set every later subscription is refused
                // with OnError and an empty disposable.
                if (this.fatalException != null) // Previous failure in managed announcements subscription, no recovery possible, notify new observer with exception
                {
                    var exError = new VciCommunicationException("Failed to subscribe to device events. A Fatal (internal) error previously occurred which is preventing device announcements from being published. " + this.fatalException.Message);
                    log.Error(exError.Message);
                    observer.OnError(exError);
                    return Disposable.Empty;
                }

                this.RefreshAnnouncementsSubscription();

                if (!this.newObservers.Contains(observer))
                {
                    this.newObservers.Add(observer);
                }

                if (!this.allObservers.Contains(observer))
                {
                    this.allObservers.Add(observer);
                }

                return new VciDeviceFinderUnsubscriber(this, observer);
            }
        }

        public void Unsubscribe(IObserver<DeviceEvent> observer)
        {
            lock (this.objLock)
            {
                if (this.allObservers.Contains(observer))
                {
                    this.allObservers.Remove(observer);
                }

                if (this.newObservers.Contains(observer))
                {
                    this.newObservers.Remove(observer);
                }

                if (this.allObservers.Count < 1) // If there are no more subscribers stop publishing to event sampling queues
                {
                    this.DisposeAnnouncementsSubscription();
                }
            }
        }

        public List<IVciDevice> GetConnectedDevices()
        {
            // Elapsed times here are wall-clock milliseconds; a system clock change during the
            // wait can shorten or lengthen the timeout.
            long dtStart = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond, dtEnd = 0;

            lock (this.objLock)
            {
                this.RefreshAnnouncementsSubscription();
                this.getConnectedDevicesMayFinish = false;
                this.pendingGetConnectedDevicesCalls++;
            }

            // Polls every GetAllDevicesWaitMs (100 ms) until the sampling tick sets the flag, a
            // fatal error is recorded, or more than GetAllDevicesWaitMaxMs (3000 ms) passes, about
            // 30 polls.
            while (!this.getConnectedDevicesMayFinish && this.fatalException == null)
            {
                Thread.Sleep(GetAllDevicesWaitMs);   // Let managed announcements subscription do its job, wait a bit for it to process streams and fill up devices list

                dtEnd = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                if (dtEnd - dtStart > GetAllDevicesWaitMaxMs) // GetAllDevices may still be waiting on managed announcements subscription to publish just one more device, producing incomplete list of devices in case the last one is missing
                {
                    log.Warn($"GetConnectedDevices (Timeout). Max delay ({GetAllDevicesWaitMaxMs} ms) was reached when waiting for latest connected devices");
                    break;
                }
            }

            // Sorted by SerialNumber so callers get a stable order regardless of announcement
            // arrival order.
            List<IVciDevice> devices;

            lock (this.objLock)
            {
                devices = (new List<IVciDevice>(this.connectedDevices)).OrderBy(d => d.SerialNumber).ToList();    // Make a copy of latest connected devices with new List

                // Without observers the subscription only exists for these calls, so the last one
                // tears it down here; with observers it keeps running for them.
                this.pendingGetConnectedDevicesCalls--;
                if (this.allObservers.Count < 1 && this.pendingGetConnectedDevicesCalls < 1)
                {
                    this.DisposeAnnouncementsSubscription();
                }
            }

            if (this.fatalException != null)    // Check flag again outside of lock for possible new exceptions
            {
                dtEnd = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                var exError = new VciCommunicationException("Failed to get connected devices. A Fatal (internal) error previously occurred which is preventing device announcements from being published. " + this.fatalException.Message);
                log.Error($"GetConnectedDevices (Fatal error). Call completed in {dtEnd - dtStart} ms. {exError.Message}");
                throw exError;
            }

            log.Trace($"GetConnectedDevices (Success). Call completed in {dtEnd - dtStart} ms");
            return devices;
        }

        public IVciDevice GetConnectedDevice(string ip)
        {
            long dtStart = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond, dtEnd = 0;

            DeviceInquirer connectedDevice = new DeviceInquirer(new HttpClient());
            VciDevice connectedDeviceDetails = connectedDevice.Inquire(ip);

            // Only an Idle unit is returned; any other status throws, whether or not the unit
            // answered.
            if (connectedDeviceDetails.DeviceStatus != DeviceStatus.Idle)
            {
                dtEnd = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                log.Trace($"GetConnectedDevice (Error). Call completed in {dtEnd - dtStart} ms");
                throw new VciCommunicationException($"Failed to get connected device. Device current status: {connectedDeviceDetails.DeviceStatus}. Expected device to be IDLE");
            }

            // Only DeviceVariant 1 and 3 are accepted; every other value throws.
            if (connectedDeviceDetails.DeviceVariant != 1 && connectedDeviceDetails.DeviceVariant != 3)
            {
                dtEnd = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                log.Trace($"GetConnectedDevice (Error). Call completed in {dtEnd - dtStart} ms");
                throw new VciCommunicationException($"Failed to get connected device. Device variant not supported: {connectedDeviceDetails.DeviceVariant}");
            }

            dtEnd = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            log.Trace($"GetConnectedDevice (Success). Call completed in {dtEnd - dtStart} ms");
            return connectedDeviceDetails;
        }

        public void Dispose()
        {
            lock (this.objLock)
            {
                this.allObservers.Clear();
                this.newObservers.Clear();
                this.DisposeAnnouncementsSubscription();
            }

            GC.SuppressFinalize(this);
        }

        private void RefreshAnnouncementsSubscription()
        {
            // The subscription is shared by observers and GetConnectedDevices; building it twice
            // would start a second sampling timer.
            if (this.announcementsSubscription != null || this.fatalException != null)    // Do not reinitialize if already exists (or had a fatal exception)
            {
                return;
            }

            // Network interfaces must be refreshed first because that creates udpClient and joins
            // the multicast group; the receive subscription below does nothing without them.
            this.RefreshNetworkInterfaces();    // If changes occurred in network interface setup

            this.RefreshUdpClientReceiveSubscription();

            // Cleared so the first tick reports every current device as new rather than diffing
            // against devices from a previous subscription.
            this.connectedDevices.Clear();    // Declutter from devices from last called udp subscription object

            this.announcementsSubscription = Observable.Interval(TimeSpan.FromMilliseconds(SamplingFrequency)).Subscribe(n =>
            {
                try
                {
                    lock (this.objLock)
                    {
                        var dtOldestPossible = DateTime.Now.Subtract(TimeSpan.FromMilliseconds(AnnouncementTtl));

                        // Only announcements stamped within the last AnnouncementTtl (2000 ms)
                        // count, so a unit that stops announcing drops out after at most one
                        // sampling tick. The queue itself is never drained here; old entries leave
                        // only when QueueBound evicts them. Distinct relies on VciDevice equality,
                        // so repeated announcements from one unit collapse only if that equality
                        // treats them as equal.
                        var latestVciDevices = new List<IVciDevice>(this.announcementsQueue.Where(message => message.Timestamp >= dtOldestPossible).Distinct().OrderBy(message => message.SerialNumber).ToList());
                        log.Trace("VCI devices published from announcements queue: [" + string.Join(", ", latestVciDevices.Select(message => message.ToString())) + "]");

                        // Both lists empty means nothing to publish; the receive path is rebuilt
                        // in case the socket or interfaces were lost. New observers stay in
                        // newObservers and get their Connected list on a later tick that sees
                        // devices.
                        if (latestVciDevices.Count < 1 && latestVciDevices.Count == this.connectedDevices.Count)   // If no data from UDP client, try to reinitialize servicing it, rebuild multicast group and publish possibly OK
                        {
                            this.getConnectedDevicesMayFinish = true;    // Let potential GetAllDevices call to continue
                            this.RefreshNetworkInterfaces();
                            this.RefreshUdpClientReceiveSubscription();
                            return;
                        }

                        var deviceEvents = this.GetDeviceEvents(latestVciDevices, this.connectedDevices);
                        // connectedDevices must be replaced only after diffing against the
                        // previous set; swapping the order would produce no
                        // Connected/Disconnected/StatusChanged events.
                        this.connectedDevices = latestVciDevices;

                        // Set on every tick before publishing, so a waiting GetConnectedDevices
                        // returns after the first tick following its refresh, which is roughly
                        // SamplingFrequency (2000 ms) after a fresh subscription starts.
                        this.getConnectedDevicesMayFinish = true;    // Let potential GetAllDevices call to continue

                        // New observers receive the full current set as Connected events instead
                        // of the diff, because they never saw the previous set. The copy is taken
                        // before newObservers is cleared so the old-observer filter below can
                        // still exclude them.
                        var tmpNewObservers = new List<IObserver<DeviceEvent>>(this.newObservers);  // Copy new observer (ones that didn't get notified for current connected device set) list by value into a tmp list to base publishing decision and avoid changing same list object by publish
                        var connectedDeviceEvents = new List<DeviceEvent>(this.connectedDevices.Select(d => new DeviceEvent(DeviceEventType.Connected, d)).ToList());
                        this.PublishDeviceEventsToSubscribers(tmpNewObservers, connectedDeviceEvents);
                                                
                        this.newObservers.Clear();  // All new observers have been notified

                        // Excluding this tick's new observers stops them from receiving both the
                        // full Connected list and the diff, which would duplicate Connected
                        // events.
                        var oldObservers = allObservers.Where(deAll => !tmpNewObservers.Any(deNew => deNew == deAll)).ToList();    // Observers that already received Connected notif array. Notif changed connected devices
                        this.PublishDeviceEventsToSubscribers(oldObservers, deviceEvents);
                    }
                }
                catch (Exception exError)
                {
                    // Any exception inside a tick is treated as fatal: fatalException is set,
                    // everything is disposed and later Subscribe and GetConnectedDevices calls
                    // fail without recovery.
                    lock (this.objLock)
                    {
                        // There was an error obtaining devices from queue of recieved announcements
                        this.PublishFatalErrorToSubscribers(exError);
                    }
                }
            }, error => {
                lock (this.objLock)
                {
                    this.PublishFatalErrorToSubscribers(error);    // Completely lost interval subscription (this might be caused by external thread disposing)
                }
            });
        }

        private void RefreshUdpClientReceiveSubscription()
        {
            // Without a client or at least one joined interface no announcements can arrive, so no
            // receive loop is started; the sampling tick retries later.
            if (this.udpClient == null || this.multicastReceivers.Count < 1)   // Do nothing if udp client is not yet initialized or it does not have any joined multicast receivers
            {
                return;
            }

            if (this.udpClientReceiveSubscription != null) // Return if already subscribed
            {
                return;
            }

            // Repeat re-issues ReceiveAsync after each datagram, giving a continuous stream; each
            // payload is turned into a VciDevice by the SLP parser.
            IObservable<VciDevice> udpClientReceiveObservable = Observable.Repeat(Observable.FromAsync(this.udpClient.ReceiveAsync)).Select(result => result.Buffer).Select(data => this.slpParser.Parse(data));
            this.udpClientReceiveSubscription = udpClientReceiveObservable.Subscribe(vciDevice =>
            {
                lock (this.objLock)
                {
                    // Keeps the queue at no more than QueueBound (1000) entries by dropping the
                    // oldest before adding; this check is correct only because every enqueue
                    // happens under objLock.
                    if (this.announcementsQueue.Count == QueueBound) // If queue is full discard oldest messages
                    {
                        this.announcementsQueue.TryDequeue(out VciDevice droppedDevice);
                    }

                    this.announcementsQueue.Enqueue(vciDevice);
                    log.Trace("VCI device published from UDP client: " + vciDevice.ToString());
                }
            }, error => {
                log.Error("Error occurred when recieving VCI device notification from UDP client. " + error.Message);
                lock (this.objLock)
                {
                    this.DisposeUdpClientReceiveSubscription();   // Dispose subscription which will cause reinitialization once new subscribers appear

                    // Socket and disposed-object errors mean the client is unusable, so it is
                    // discarded and recreated by the next RefreshNetworkInterfaces; other errors
                    // keep the client and only drop the subscription.
                    if (error is SocketException || error is ObjectDisposedException)  // Need to dispose udp client as are no new sockets in station
                    {
                        this.DisposeUdpClient();
                    }
                }
            });
        }

        private void RefreshNetworkInterfaces()
        {
            try
            {
                if (this.udpClient == null)   // Init UPD client to port that will receive devices messages and detect events about their statuses
                {
                    this.udpClient = new UdpClient(UdpClientPort, AddressFamily.InterNetwork);
                }

                List<Nic> networkInterfaces = GetNetworkInterfaces(); // Refresh interfaces

                // The group is left and rejoined only when the set of interfaces or their IPv4
                // addresses changes, avoiding needless rejoin on every tick.
                if (this.HasNetworkInterfacesChanged(networkInterfaces, this.multicastReceivers)) // Reinitialize multicast only if changes to NIC detected
                {
                    // DropMulticastGroup is called once per previously joined interface, matching
                    // the number of earlier joins.
                    this.DropMulticastGroup(this.udpClient, UdpClientMulticastAddress, this.multicastReceivers.Count);
                    networkInterfaces = this.TryJoinMulticastGroup(log, this.udpClient, UdpClientMulticastAddress, networkInterfaces);

                    this.multicastReceivers?.Clear();
                    this.multicastReceivers = new List<Nic>(networkInterfaces);  // Update internal objects

                    // With no joined interface nothing can be received, so the receive
                    // subscription is stopped; it restarts once an interface appears.
                    if (this.multicastReceivers.Count < 1)  // Unsubscribe if no interfaces available to join multicase group (disconnected from WiFi without manually stopping subscription)
                    {
                        this.DisposeUdpClientReceiveSubscription();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to refresh changes in network interfaces. " + e.Message);
                // Both client and subscription are discarded so the next refresh starts from a
                // fresh UdpClient.
                this.DisposeUdpClientReceiveSubscription(); // Most probably failure in udp client/subscription, stop subscription and reinitialize later
                this.DisposeUdpClient();
            }
        }

        /// <summary>
        /// Tears down the sampling timer, forgets published devices and closes the socket, so the
        /// next subscriber or GetConnectedDevices call builds everything again.
        /// </summary>
        private void DisposeAnnouncementsSubscription()
        {
            this.announcementsSubscription?.Dispose();
            this.announcementsSubscription = null;
            this.connectedDevices?.Clear();

            this.DisposeUdpClientReceiveSubscription();
            this.DisposeUdpClient();

        }

        private void DisposeUdpClientReceiveSubscription()
        {
            this.udpClientReceiveSubscription?.Dispose();   // Watch out for if udp client dispose fails to stop client listening thread
            this.udpClientReceiveSubscription = null;
        }

        private void DisposeUdpClient()
        {
            this.udpClient?.Dispose();  // Check first if udp client already closed
            this.udpClient = null;
            // Joined interfaces belong to the disposed client, so they are forgotten; the next
            // refresh then sees a change and rejoins on the new client.
            this.multicastReceivers?.Clear();
        }

        private List<Nic> GetNetworkInterfaces()
        {
            var eligibleInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(
                ni => ni.OperationalStatus == OperationalStatus.Up &&
                (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                UdpClientMulticastInterfaces.Any(ai => ai.Equals(ni.Name, StringComparison.OrdinalIgnoreCase))));

            var namedInterfaces = new List<Nic> { };
            var wifiInterfaces = new List<Nic> { };

            foreach (var netInterface in eligibleInterfaces)
            {
                // Only the first IPv4 unicast address is used, since the multicast join works per
                // IPv4 interface address; interfaces with no IPv4 address are skipped.
                var properties = netInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(ma => ma.Address.AddressFamily == AddressFamily.InterNetwork);
                if (properties != null && netInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    wifiInterfaces.Add(new Nic
                    {
                        Name = netInterface.Name,
                        IpV4Address = properties.Address.ToString()
                    });
                }
                else if (properties != null)
                {
                    namedInterfaces.Add(new Nic
                    {
                        Name = netInterface.Name,
                        IpV4Address = properties.Address.ToString()
                    });
                }
            }

            // If any interface matches a listed name, only those are used and other wireless
            // interfaces are ignored; wireless-type interfaces serve only as a fallback.
            if (namedInterfaces.Count < 1)  // Interfaces matched by name take precedence over other wireless interfaces
            {
                return wifiInterfaces;
            }

            return namedInterfaces;
        }

        private static List<Nic> GetNetworkInterfacesByType(NetworkInterfaceType networkInterfaceType)  // If need to filter by other types like ethernet etc
        {
            var interfaceGroup = NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType == networkInterfaceType);
            var networkInterfaces = new List<Nic> { };

            foreach (var netInterface in interfaceGroup)
            {
                var properties = netInterface.GetIPProperties().UnicastAddresses.Where(ma => ma.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                if (properties != null)
                {
                    networkInterfaces.Add(new Nic
                    {
                        Name = netInterface.Name,
                        IpV4Address = properties.Address.ToString()
                    });
                }
            }

            return networkInterfaces;
        }

        private bool HasNetworkInterfacesChanged(List<Nic> networkInterfacesFirst, List<Nic> networkInterfacesSecond)
        {
            if (networkInterfacesFirst.Count != networkInterfacesSecond.Count)
            {
                return true;
            }

            // Compared by name and IPv4 address regardless of order; e.g. wlan0 changing from one
            // address to another counts as a change even though the count stays the same.
            return networkInterfacesFirst.Where(niFirst => !networkInterfacesSecond.Any(niSecond => niSecond.Name == niFirst.Name && niSecond.IpV4Address == niFirst.IpV4Address)).Count() > 0;
        }

        private List<Nic> TryJoinMulticastGroup(ILog log, UdpClient udpClient, IPAddress multicastAddress, List<Nic> networkInterfaces)
        {
            var joinedInterfaces = new List<Nic> { };

            foreach (Nic ni in networkInterfaces)
            {
                try
                {
                    // Each interface is joined separately by its local IPv4 address; a failing
                    // interface is logged and left out so the others still receive.
                    udpClient.JoinMulticastGroup(multicastAddress, IPAddress.Parse(ni.IpV4Address));
                    joinedInterfaces.Add(ni);
                }
                catch (Exception e)
                {
                    log.Error("Failed to join local address " + ni.IpV4Address + " [" + ni.Name + "] to multicast group. " + e.Message);
                    continue;
                }
            }

            return joinedInterfaces;
        }

        private void DropMulticastGroup(UdpClient udpClient, IPAddress multicastAddress, int joinMulticastGroupInvocations)
        {
            try
            {
                foreach (Nic ni in this.multicastReceivers.Take(joinMulticastGroupInvocations))
                {
                    udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(multicastAddress, IPAddress.Parse(ni.IpV4Address)));
                }
            }
            catch (Exception e)
            {
                throw new VciCommunicationException("Could not drop multicast group. " + e.Message);
            }
        }

        private List<DeviceEvent> GetDeviceEvents(List<IVciDevice> newVciDevices, List<IVciDevice> previousVciDevices)
        {
            var deviceEvents = new List<DeviceEvent> { };
            // Devices are matched by SerialNumber only; a serial in both sets with a different
            // DeviceStatus becomes StatusChanged, otherwise no event.
            var vciDevicesConnected = newVciDevices.Where(vciMsg => !previousVciDevices.Any(previousVciMsg => previousVciMsg.SerialNumber == vciMsg.SerialNumber));
            var vciDevicesDisconnected = previousVciDevices.Where(previousVciMsg => !newVciDevices.Any(vciMsg => vciMsg.SerialNumber == previousVciMsg.SerialNumber));
            var vciDevicesStatusChanged = newVciDevices.Where(vciMsg => previousVciDevices.Any(previousVciMsg => previousVciMsg.SerialNumber == vciMsg.SerialNumber && previousVciMsg.DeviceStatus != vciMsg.DeviceStatus));

            foreach (var d in vciDevicesConnected)
            {
                deviceEvents.Add(new DeviceEvent(DeviceEventType.Connected, d));
            }

            foreach (var d in vciDevicesDisconnected)
            {
                deviceEvents.Add(new DeviceEvent(DeviceEventType.Disconnected, d));
            }

            foreach (var d in vciDevicesStatusChanged)
            {
                deviceEvents.Add(new DeviceEvent(DeviceEventType.StatusChanged, d));
            }

            return deviceEvents;
        }

        private void PublishDeviceEventsToSubscribers(List<IObserver<DeviceEvent>> deviceEventObservers, List<DeviceEvent> deviceEvents)
        {
            if (deviceEventObservers.Count < 1 || deviceEvents.Count < 0)
            {
                return;
            }

            foreach (DeviceEvent de in deviceEvents)
            {
                foreach (IObserver<DeviceEvent> observer in deviceEventObservers)
                {
                    observer.OnNext(de);
                }
            }
        }

        private void PublishFatalErrorToSubscribers(Exception exception)
        {
            // Stored before disposal and notification so any later Subscribe or
            // GetConnectedDevices sees the failure.
            this.fatalException = exception;
            var exError = new VciCommunicationException("Fatal (internal) error when trying to publish device announcements. " + exception.Message);
            log.Error(exError.Message);

            this.DisposeAnnouncementsSubscription();

            // Iterates over a copy because an observer's OnError may unsubscribe and change
            // allObservers.
            foreach (IObserver<DeviceEvent> observer in new List<IObserver<DeviceEvent>>(this.allObservers))
            {
                observer.OnError(new VciCommunicationException(exception.Message));
            }
        }
    }
}
