namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    /// <summary>
    /// Application layer timing of ISO 15765-3 / ISO 14229 requests, all times in milliseconds.
    /// P2Client is the wait for a response, P2ClientExt the wait after a "response pending"
    /// (0x78) reply, and P3CanPhysical and P3CanFunctional the wait after a request that expects
    /// no (more) responses. Retries is how often a request is sent again after a failure, and
    /// Nrc78Timeout the longest time a server may keep answering "response pending". P2Server and
    /// P2ServerExt are the values reported by the server in its session control response.
    /// A DetectionMode, when set, makes the request be sent again periodically until a response
    /// arrives or P2Client expires.
    /// </summary>
    public struct TimingParameters
    {
        private const int DefaultP2ClientMs = 1000;
        private const int DefaultP2ClientExtMs = 5500;
        private const int DefaultP3CanPhysicalMs = 100;
        private const int DefaultP3CanFunctionalMs = 1000;
        private const int DefaultRetries = 2;
        private const uint DefaultNrc78TimeoutMs = 60000;

        /// <summary>
        /// With useDefaults the default timing is filled in; otherwise every value is 0.
        /// </summary>
        public TimingParameters(bool useDefaults)
            : this()
        {
            if (useDefaults)
            {
                this.P2Client = DefaultP2ClientMs;
                this.P2ClientExt = DefaultP2ClientExtMs;
                this.P3CanPhysical = DefaultP3CanPhysicalMs;
                this.P3CanFunctional = DefaultP3CanFunctionalMs;
                this.Retries = DefaultRetries;
                this.Nrc78Timeout = DefaultNrc78TimeoutMs;
            }
        }

        public int P2Client { get; set; }

        public int P2ClientExt { get; set; }

        public int P3CanPhysical { get; set; }

        public int P3CanFunctional { get; set; }

        public int Retries { get; set; }

        public uint Nrc78Timeout { get; set; }

        public short P2Server { get; set; }

        public short P2ServerExt { get; set; }

        public DetectionMode DetectionMode { get; set; }

        public override string ToString()
        {
            return string.Format("P2Client={0} P2ClientExt={1} P3CanPhysical={2} P3CanFunctional={3} Retries={4} Nrc78Timeout={5}",
                this.P2Client, this.P2ClientExt, this.P3CanPhysical, this.P3CanFunctional, this.Retries, this.Nrc78Timeout);
        }
    }
}
