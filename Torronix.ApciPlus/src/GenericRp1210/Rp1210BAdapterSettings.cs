/*
 * Adapter settings of an RP1210B (or later) adapter: the bus speed and the filter and echo flags,
 * plus the inclusive filtering flag and the transmit and receive buffer sizes given at
 * construction.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.GenericRp1210
{
    /// <summary>
    /// Holds RP1210B adapter settings: the base bus speed, filter and echo flags, plus an inclusive
    /// filtering flag and transmit and receive buffer sizes. Each shorter constructor chains to the
    /// six-argument one, passing false for any flag not given and the adapter's default buffer
    /// sizes when none are given; Clone goes through the copy constructor.
    /// </summary>
    public class Rp1210BAdapterSettings : Rp1210AdapterSettingsBase
    {
        public Rp1210BAdapterSettings(uint busSpeed)
            : this(busSpeed, false, false, false, Rp1210Adapter.DefaultTxBuffer, Rp1210Adapter.DefaultRxBuffer)
        {
        }

        public Rp1210BAdapterSettings(uint busSpeed, int txBufSize, int rxBufSize)
            : this(busSpeed, false, false, false, txBufSize, rxBufSize)
        {
        }

        public Rp1210BAdapterSettings(uint busSpeed, bool setAllFiltersToPass)
            : this(busSpeed, setAllFiltersToPass, false, false, Rp1210Adapter.DefaultTxBuffer, Rp1210Adapter.DefaultRxBuffer)
        {
        }

        public Rp1210BAdapterSettings(uint busSpeed, bool setAllFiltersToPass, bool inclusiveFiltering, bool echoOn)
            : this(busSpeed, setAllFiltersToPass, inclusiveFiltering, echoOn, Rp1210Adapter.DefaultTxBuffer, Rp1210Adapter.DefaultRxBuffer)
        {
        }

        /// <summary>
        /// Only the bus speed goes to the base; the flags are set here through the base's
        /// properties, which ApplySettings reads.
        /// </summary>
        public Rp1210BAdapterSettings(uint busSpeed, bool setAllFiltersToPass, bool inclusiveFiltering, bool echoOn, int txBufSize, int rxBufSize)
            : base(busSpeed)
        {
            this.SetAllFiltersToPass = setAllFiltersToPass;
            this.InclusiveFiltering = inclusiveFiltering;
            this.EchoOn = echoOn;
            this.TxBufSize = txBufSize;
            this.RxBufSize = rxBufSize;
        }

        /// <summary>
        /// Copies the base fields, CurrentBusSpeed included, then this class's three own
        /// properties; a property added to this class must be copied here too, or clones lose it.
        /// </summary>
        public Rp1210BAdapterSettings(Rp1210BAdapterSettings other)
            : base(other)
        {
            this.InclusiveFiltering = other.InclusiveFiltering;
            this.TxBufSize = other.TxBufSize;
            this.RxBufSize = other.RxBufSize;
        }

        public bool InclusiveFiltering { get; set; }

        public int TxBufSize { get; set; }

        public int RxBufSize { get; set; }

        /// <summary>
        /// All copied properties are value types, so changing the clone leaves these settings
        /// unchanged.
        /// </summary>
        public override IAdapterSettings Clone()
        {
            return new Rp1210BAdapterSettings(this);
        }
    }
}
