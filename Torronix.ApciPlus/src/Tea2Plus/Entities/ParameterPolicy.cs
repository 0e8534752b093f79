using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    /// <summary>
    /// Parameter policy for enabling/disabling reading and writing from/of the parameter.
    /// 
    /// Since this is a flag enum mask, observe that you can either create a policy by itself, or compine them
    /// using the or operator. 
    /// </summary>
    [Serializable]
    public class ParameterPolicy
    {
        public ParameterPolicy(PolicyFlags flags)
        {
            Flags = flags;
        }

        /// <summary>
        /// Contains the property mask set. 
        /// </summary>
        public PolicyFlags Flags { get; set; }

        public bool HasFlag(PolicyFlags parameterPropertyMask)
        {
            // True if any of the requested bits is set, not all of them. NoFlags always gives
            // false.
            return (Flags & parameterPropertyMask) > 0;
        }

        /// <summary>
        /// Asking for NoFlags is true only when no flag is set, because with a zero mask the AND
        /// test would always be true.
        /// </summary>
        public bool HasAllFlags(PolicyFlags parameterPropertyMask)
        {
            if (parameterPropertyMask == PolicyFlags.NoFlags)
            {
                return Flags == PolicyFlags.NoFlags;
            }
            return (Flags & parameterPropertyMask) == parameterPropertyMask;
        }

        public ParameterPolicy Clone()
        {
            return new ParameterPolicy(Flags);
        }

        #region Object overrides

        public override string ToString()
        {
            // Removes the spaces from the flag list, so "Read, Write" becomes "Read,Write".
            return Flags.ToString().Replace(" ", "");
        }

        #endregion

    }
}
