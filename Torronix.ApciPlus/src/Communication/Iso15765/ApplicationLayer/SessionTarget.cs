using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    /// <summary>
    /// A target of a diagnostic session: the target address and whether it is addressed
    /// physically or functionally, and for remote diagnostics the remote address (address
    /// extension) the target is reached through.
    /// </summary>
    public struct SessionTarget
    {
        public SessionTarget(ushort targetAddress, TAType targetType)
            : this(targetAddress, 0, false, targetType)
        {
        }

        public SessionTarget(ushort targetAddress, byte remoteAddress, bool isRemoteDiagnostics, TAType targetType)
        {
            this.TargetAddress = targetAddress;
            this.RemoteAddress = remoteAddress;
            this.IsRemoteDiagnostics = isRemoteDiagnostics;
            this.TargetType = targetType;
        }

        public ushort TargetAddress { get; private set; }

        public byte RemoteAddress { get; private set; }

        public bool IsRemoteDiagnostics { get; private set; }

        public TAType TargetType { get; private set; }

        public override string ToString()
        {
            return this.IsRemoteDiagnostics
                ? string.Format("{0} 0x{1:X2} (remote 0x{2:X2})", this.TargetType, this.TargetAddress, this.RemoteAddress)
                : string.Format("{0} 0x{1:X2}", this.TargetType, this.TargetAddress);
        }
    }
}
