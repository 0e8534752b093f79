using Newtonsoft.Json;
using System;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;

namespace Torronix.ApciPlus.Tea2Plus
{
    /// <summary>
    /// Contaier object for controlling timeouts and maximum reset times.
    /// </summary>
    [Serializable]
    public class MaximumResetTimes
    {
        /// <summary>
        /// Values are in milliseconds: 42 * 1000 is 42000 ms, which is 42 s, and 30 * 1000 is 30000
        /// ms.
        /// </summary>
        public const uint DefaultMaximumKeyOffOnResetTime = 42 * 1000; 
        public const uint DefaultMaximumHardResetTime = 30 * 1000;

        uint _maximumKeyOffOnResetTime;
        [JsonProperty]
        public uint MaximumKeyOffOnResetTime
        {
            get { return _maximumKeyOffOnResetTime; }
            set
            {
                _maximumKeyOffOnResetTime = value;
            }
        }
        [JsonProperty]
        public uint MaximumHardResetTime { get; set; }

        /// <summary>
        /// Construstor that defaults to MaximumHardResetTime and the NRC 78 timeout of the App layer.
        /// </summary>
        /// <param name="appLayer">The App layer</param>
        public MaximumResetTimes(IDiagnosticServices appLayer)
            : this(DefaultMaximumHardResetTime, appLayer.GetTiming().Nrc78Timeout)
        {
        }

        /// <summary>
        /// Constructor for the defaults
        /// </summary>
        public MaximumResetTimes()
            : this(DefaultMaximumHardResetTime, DefaultMaximumKeyOffOnResetTime)
        {
        }

        /// <summary>
        /// Constructor with explicit reset times
        /// </summary>
        /// <param name="MaximumHardResetTime"></param>
        /// <param name="MaximumKeyOffOnResetTime"></param>
        [JsonConstructor]
        public MaximumResetTimes(uint MaximumHardResetTime, uint MaximumKeyOffOnResetTime)
        {
            this.MaximumHardResetTime = MaximumHardResetTime;
            this.MaximumKeyOffOnResetTime = MaximumKeyOffOnResetTime;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public MaximumResetTimes(MaximumResetTimes other)
            : this(other.MaximumHardResetTime, other.MaximumKeyOffOnResetTime)
        {}
    }
}
