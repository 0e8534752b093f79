/*
 * Holds one device's reported data as settable properties, but ties its identity to the serial
 * number given at construction. Equality and the hash code both use only that serial number, so
 * instances built from separate discovery results for the same unit compare equal and collapse to
 * one entry in a hash set or dictionary. ToString and ShortInfo share one text form built from
 * name, serial number and IP address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace Torronix.Apis.VciService.Model
{
    /// <summary>
    /// Represents a device
    /// </summary>
    public class VciDevice : IVciDevice
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VciDevice"/> class.
        /// </summary>
        /// <param name="serialNumber">serial number</param>
        public VciDevice(int serialNumber)
        {
            // DateTime.Now gives local time, captured once here; Timestamp has no setter, so it
            // records when this object was built, not when its other properties were later filled
            // in.
            this.Timestamp = DateTime.Now;
            // SerialNumber is get-only and assigned only here, so the hash code and equality never
            // change while the settable properties are updated, and the object stays in the same
            // hash bucket.
            this.SerialNumber = serialNumber;
        }

        /// <summary>
        /// Gets or sets the device identifier
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// Gets the serial number of the device
        /// </summary>
        public int SerialNumber { get; }

        /// <summary>
        /// Gets or sets the name of the paired tester
        /// </summary>
        public string PairedTester { get; set; }

        /// <summary>
        /// Gets or sets the pairing key
        /// </summary>
        public string PairingKey { get; set; }

        /// <summary>
        /// Gets or sets the kl 15
        /// </summary>
        public int Kl15 { get; set; }

        /// <summary>
        /// Gets or sets the kl 30
        /// </summary>
        public int Kl30 { get; set; }

        /// <summary>
        /// Gets the timestamp of when this instance was created
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Gets or sets the name of the device
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the device variant
        /// </summary>
        public int DeviceVariant { get; set; }

        /// <summary>
        /// Gets or sets the device status
        /// </summary>
        public DeviceStatus DeviceStatus { get; set; }

        /// <summary>
        /// Gets or sets the type of connection
        /// </summary>
        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets the wlan signal strength
        /// </summary>
        public List<MacStrength> WlanSignalStrength { get; set; }

        /// <summary>
        /// Gets or sets the wlan mac
        /// </summary>
        public PhysicalAddress WlanMac { get; set; }

        /// <summary>
        /// Gets or sets the ip
        /// </summary>
        public IPAddress IP { get; set; }

        /// <summary>
        /// Gets or sets the ip6
        /// </summary>
        public IPAddress IP6 { get; set; }

        /// <summary>
        /// Gets or sets the package date of the update
        /// </summary>
        public DateTime PackageDate { get; set; }

        /// <summary>
        /// Gets or sets the version of the update
        /// </summary>
        public string PackageVersion { get; set; }

        /// <summary>
        /// Gets or sets the version of the boot image
        /// </summary>
        public string VersionBootImage { get; set; }

        /// <summary>
        /// Gets or sets the version of the app image
        /// </summary>
        public string VersionAppImage { get; set; }

        /// <summary>
        /// Gets or sets the update status boot
        /// </summary>
        public int UpdateStatusBoot { get; set; }

        /// <summary>
        /// Gets or sets the update status app
        /// </summary>
        public int UpdateStatusApp { get; set; }

        /// <summary>
        /// Gets or sets the current image boot
        /// </summary>
        public int CurrentImageBoot { get; set; }

        /// <summary>
        /// Gets or sets the current image app
        /// </summary>
        public int CurrentImageApp { get; set; }

        /// <summary>
        /// Gets or sets the update frequency
        /// </summary>
        public int UpdateFrequency {get; set;}

        /// <summary>
        /// Gets or sets the hardware version product
        /// </summary>
        public string HWVerProduct { get; set; }

        /// <summary>
        /// Gets the short info
        /// </summary>
        public string ShortInfo => this.ToString();

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return $"{this.DeviceName} ({this.SerialNumber}, {this.IP})";
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="VciDevice" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        protected bool Equals(VciDevice other)
        {
            // Only serial numbers are compared, so two instances with the same serial number but
            // different IP, name or firmware fields are equal; other must be non-null, which the
            // object overload checks before calling.
            return this.SerialNumber == other.SerialNumber;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null argument is never equal to an existing instance.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // Same reference means equal without comparing fields.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact runtime types must match, so an instance of a derived type never equals a
            // plain VciDevice even with the same serial number, which keeps the comparison
            // symmetric.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            // The cast cannot fail here because the runtime types matched above.
            return this.Equals((VciDevice)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The serial number itself is the hash, which matches Equals: equal serial numbers
            // always give equal hash codes, for example serial 1234 hashes to 1234.
            return this.SerialNumber;
        }
    }
}
