using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.GenericRp1210
{
    /// <summary>
    /// This class provides the status and client count associated with the specified device/protocol
    /// and is the base class for all status count pair classes.
    /// </summary>
    /// <remarks>
    /// A status count pair consists of two bytes.  The first byte is a bit encoded field describing
    /// the status of the device/protocol.  This class does offer an interpretation of this single 
    /// status byte.  The protocol will dictate specific status values.
    /// </remarks>
    public abstract class StatusCountPair : BytePair
    {
        #region Construction
        /// <summary>
        /// The status is stored as the low byte and the client count as the high byte of the base
        /// pair.
        /// </summary>
        internal StatusCountPair(byte status, byte clientCount) : base(status, clientCount)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the status byte as reported by the RP1210 device.  This byte is encoded as
        /// a bit field where each bit has specific meaning for the associated device/protocol.
        /// </summary>
        /// <remarks>
        /// See <see cref="IsStatusFlagActive"/> to retrieve a particular flag from this field.
        /// </remarks>
        public byte Status
        {
            get { return LowByte; }
        }

        /// <summary>
        /// Returns the client count indicating the number of active clients registered to this
        /// device/protocol.
        /// </summary>
        public byte ClientCount
        {
            get { return HighByte; }
        }

        /// <summary>
        /// Returns a collection of all active (those that are 'true') status flags decoded
        /// from the status and client count pair.
        /// </summary>
        public abstract IList<string> ActiveStatusFlags { get; }
        #endregion

        #region Public methods

        /// <summary>
        /// Retrieves the status flag at the given index from the status field.
        /// </summary>
        /// <param name="index">
        /// the bit index into the status field from which to retrieve the flag value.
        /// </param>
        /// <returns>
        /// true if the status flag at the given index is active.
        /// </returns>
        public bool IsStatusFlagActive(int index)
        {
            // Shifts first and then masks. For example, status 0x05 with index 2 gives 0x05 >> 2 =
            // 1, and 1 & 1 = 1, so the flag is active. An index of 8 or more always gives false.
            return (Status >> index & 0x01) != 0;
        }
        #endregion

        /// <summary>
        /// Returns this <see cref="StatusCountPair"/> as a single line string containing its name
        /// and the hex value of the status and count bytes.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: Status=0x{1:x2} ClientCount=0x{2:x2}", Name, Status, ClientCount);
        }
    }

    /// <summary>
    ///  This class describes the RP1210 hardware device portion of the byte stream returned from RP1210_ReadHardwareStatus.
    /// </summary>
    public class HardwareDevice : StatusCountPair
    {
        internal HardwareDevice(byte status, byte clientCount) : base(status, clientCount)
        {
        }

        /// <summary>
        /// Returns a value indicating whether the device is located or otherwise detected
        /// as attached to the PC system.  This flag is normally indicated by the device driver
        /// DLL during driver initialization.
        /// </summary>
        public bool IsLocated { get { return IsStatusFlagActive(0); } }

        /// <summary>
        /// Returns a value indicating whether the device is the internally communicating device.
        /// </summary>
        public bool IsInternal { get { return IsStatusFlagActive(1); } }

        /// <summary>
        /// The device is an external communications device.
        /// </summary>
        public bool IsExternal { get { return IsStatusFlagActive(2); } }

        /// <summary>
        /// Provides a collection of the active status flag names for the status byte
        /// associated with the RP1210 device.
        /// </summary>
        /// <remarks>
        /// This property call will evaluate each of the bits in the status field as returned
        /// by the RP1210 device and return a list of 'ON' bits by name.
        /// </remarks>
        public override IList<string> ActiveStatusFlags
        {
            // A new list is built on every read, so callers may change it without affecting
            // anything else.
            get
            {
                var activeFlags = new List<string>();
                if (IsLocated) activeFlags.Add("Located");
                if (IsInternal) activeFlags.Add("Internal");
                if (IsExternal) activeFlags.Add("External");

                return activeFlags;
            }
        }

        public override string Name
        {
            get { return "Hardware Device"; }
        }
    }

    /// <summary>
    /// Provides a summary of the status and client count for some network protocol. This
    /// summary is obtained from the bytes read by a call to <see cref="RP1210Functions.RP1210_ReadHardwareStatus"/>.
    /// </summary>
    public abstract class LinkStatusCount : StatusCountPair
    {
        internal LinkStatusCount(byte status, byte clientCount) : base(status, clientCount)
        {
        }

        /// <summary>
        /// Returns a value indicating whether the associated protocol link is connected to a remote device.
        /// </summary>
        public bool IsActivated { get { return IsStatusFlagActive(0); } }

        /// <summary>
        /// Returns a value indicating whether traffic is detected on the associated protocol link or not.
        /// This flag is valid only if <see cref="IsActivated"/> is true.
        /// </summary>
        public bool IsRecentTraffic { get { return IsStatusFlagActive(1); } }

        /// <summary>
        /// Only bits 0 and 1 are named here; bits 2 to 7 are never listed for links that are not
        /// CAN based.
        /// </summary>
        public override IList<string> ActiveStatusFlags
        {
            get
            {
                var results = new List<string>();
                if (IsActivated) results.Add("Activated");
                if (IsRecentTraffic) results.Add("Recent Traffic");

                return results;
            }
        }
    }

    public abstract class CanBasedLinkStatusCount : LinkStatusCount
    {
        internal CanBasedLinkStatusCount(byte status, byte clientCount) : base(status, clientCount)
        {
        }

        /// <summary>
        /// Returns a value indicating whether the associated protocol CAN link is off and is no
        /// longer operational.  This flag is valid only if <see cref="IsActivated"/> is true.
        /// </summary>
        public bool IsCanBusOff { get { return IsStatusFlagActive(2); } }

        public override IList<string> ActiveStatusFlags
        {
            get
            {
                // Adds to the list the base class just built; this relies on that property
                // returning a new list each time.
                var results = base.ActiveStatusFlags;

                // The bus-off flag always comes after the base flags in the list.
                if (IsCanBusOff) results.Add("CAN Bus Off");

                return results;
            }
        }
    }

    /// <summary>
    /// This class describes the status and client count for the SAE J1939 protocol link.
    /// </summary>
    public class SaeJ1939Link : CanBasedLinkStatusCount
    {
        internal SaeJ1939Link(byte status, byte clientCount) : base(status, clientCount)
        {
        }
        public override string Name
        {
            get { return "SAE J1939 Link"; }
        }
    }

    /// <summary>
    /// This class describes the status and client count for the SAE J1708 protocol link.
    /// </summary>
    public class SaeJ1708Link : LinkStatusCount
    {
        internal SaeJ1708Link(byte status, byte clientCount) : base(status, clientCount)
        {
        }
        public override string Name
        {
            get { return "SAE J1708 Link"; }
        }
    }

    

    /// <summary>
    /// This class describes the status and client count for the ISO CAN protocol link.
    /// </summary>
    public class IsoCanLink : CanBasedLinkStatusCount
    {
        internal IsoCanLink(byte status, byte clientCount) : base(status, clientCount)
        {
        }
        public override string Name
        {
            get { return "CAN Link"; }
        }
    }


    /// <summary>
    /// This class describes the status and client count for the SAE J1850 protocol link.
    /// </summary>
    public class SaeJ1850Link : LinkStatusCount
    {
        internal SaeJ1850Link(byte status, byte clientCount) : base(status, clientCount)
        {
        }
        public override string Name
        {
            get { return "SAE J1850 Link"; }
        }
    }

    /// <summary>
    /// This class describes the status and client count for the ISO 15765 protocol link.
    /// </summary>
    public class Iso15765Link : CanBasedLinkStatusCount
    {
        internal Iso15765Link(byte status, byte clientCount) : base(status, clientCount)
        {
        }
        public override string Name
        {
            get { return "ISO 15765 Link"; }
        }
    }

    /// <summary>
    /// This class describes the status and client count for the ISO 9141 protocol link.
    /// </summary>
    public class Iso9141Link : LinkStatusCount
    {
        internal Iso9141Link(byte status, byte clientCount)
            : base(status, clientCount)
        {
        }
        public override string Name
        {
            get { return "Iso 9141 Link"; }
        }
    }

    /// <summary>
    /// This class describes the status and client count for the KWP 2000 protocol link.
    /// </summary>
    public class Kwp2000Link : LinkStatusCount
    {
        internal Kwp2000Link(byte status, byte clientCount) : base(status, clientCount)
        {
        }
        public override string Name
        {
            get { return "KWP 2000 Link"; }
        }
    }

    /// <summary>
    /// This class describes the status and client count for the GM ALDL protocol link.
    /// </summary>
    public class GmAldlLink : LinkStatusCount
    {
        internal GmAldlLink(byte status, byte clientCount) : base(status, clientCount)
        {
        }
        public override string Name
        {
            get { return "GM ALDL Link"; }
        }
    }
}
