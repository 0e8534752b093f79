/*
 * Makes one node (or all nodes, functionally) change to a diagnostic session. A session change
 * that makes the node reset (programming session) may take the given time to be answered.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using DiagnosticSessionControl = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.DiagnosticSessionControl;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class DiagnosticSessionControlTask : ServiceTask
    {
        private readonly SessionType sessionType;

        public DiagnosticSessionControlTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, bool suppressPositiveResponse, SessionType sessionType, int priority)
            : base(appLayer, sa, ta, taType, suppressPositiveResponse, priority)
        {
            this.sessionType = sessionType;
        }

        public DiagnosticSessionControlTask(IApplicationLayerProvider provider, ushort ta, TAType taType, bool suppressPositiveResponse, SessionType sessionType, int priority)
            : base(provider, ta, taType, suppressPositiveResponse, priority)
        {
            this.sessionType = sessionType;
        }

        public DiagnosticSessionControlTask(IApplicationLayerProvider provider, ushort ta, TAType taType, bool suppressPositiveResponse, SessionType sessionType, MaximumResetTimes maximumResetTimes, int priority)
            : this(provider, ta, taType, suppressPositiveResponse, sessionType, priority)
        {
            MaximumResetTimes = maximumResetTimes;
        }

        public SessionType SessionType => sessionType;

        /// <summary>
        /// How long the node may answer "response pending" while it resets into the session; null
        /// keeps the timing of the application layer.
        /// </summary>
        public MaximumResetTimes MaximumResetTimes { get; }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.DiagnosticSessionControl;
        }

        protected override void SendRequest(IServiceBase service)
        {
            var request = new DiagnosticSessionControl.RequestParams
            {
                AddressInfo = AddressInfo,
                SuppressPositiveResponse = SuppressPositiveResponse,
                Sessiontype = (byte)sessionType
            };
            if (MaximumResetTimes == null)
            {
                ((IDiagnosticSessionControl)service).Request(request);
            }
            else
            {
                TimingParameters timing = AppLayer.GetTiming();
                timing.Nrc78Timeout = MaximumResetTimes.MaximumHardResetTime;
                ((IDiagnosticSessionControl)service).Request(request, timing);
            }
        }
    }
}
