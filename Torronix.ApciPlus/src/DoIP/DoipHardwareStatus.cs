/*
 * Collects per-connection DoIP status entries. Callers can enumerate them, index them by position,
 * or ask whether a given remote IP is connected. ToString prints one line per entry.
 */
namespace Torronix.ApciPlus.DoIP {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;

    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.DoIP.Iso13400.Messages;

    internal class DoipHardwareStatus : IDoipHardwareStatus {
        private List<IDoipConnectionStatus> list;

        public DoipHardwareStatus(bool isConnected, IPAddress remoteIpAddress, RoutingActivationResponseCode activationStatus) {
            this.list = new List<IDoipConnectionStatus>{
                new DoipConnectionStatus(isConnected, remoteIpAddress, activationStatus)
            };
        }

        public DoipHardwareStatus(List<IDoipConnectionStatus> list) {
            // The given list is stored by reference, so later changes made through the caller's
            // list show up here.
            this.list = list;
        }

        public override string ToString() {
            var statusText = new StringBuilder();
            foreach (var connectionStatus in list) {
                statusText.AppendLine(connectionStatus.ToString());
            }
            return statusText.ToString();
        }

        public IEnumerator<IDoipConnectionStatus> GetEnumerator() {
            return this.list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        public int Count {
            get {
                return this.list.Count;
            }
        }

        public IDoipConnectionStatus this[int index] {
            get {
                return this.list[index];
            }
        }

        public bool this[IPAddress ip] {
            get {
                // Only the first entry with an equal address counts; later duplicates are ignored.
                var status = this.list.FirstOrDefault(s => s.RemoteIpAddress.Equals(ip));
                if (status != null) {
                    return status.IsConnected;
                }

                // An unknown address throws KeyNotFoundException instead of returning false.
                // Callers must be sure the address is present, or catch the exception.
                throw new KeyNotFoundException(String.Format("No connection found for Ip: {0}", ip));
            }
        }
    }
}
