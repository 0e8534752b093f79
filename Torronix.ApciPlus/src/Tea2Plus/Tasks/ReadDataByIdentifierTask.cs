/*
 * Reads data identifiers from one node (or all nodes, functionally). Every positive answer is
 * kept; SinglePositiveConfirm is the answer of a physical request.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;
using ReadDataByIdentifier = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDataByIdentifier;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Gathers every ReadDataByIdentifier confirm that reaches this task, whichever node sent it,
    /// and drops confirms of any other type.
    /// </summary>
    internal class ReadDataByIdentifierTask : ServiceTask
    {
        /// <summary>
        /// The caller's array is kept without copying and sent whole in one request, so every
        /// identifier in it goes to the node together.
        /// </summary>
        private readonly ushort[] dataIdentifiers;
        /// <summary>
        /// Guarded by Lock, because HandleConfirm adds to it while SinglePositiveConfirm reads it.
        /// </summary>
        private readonly List<ReadDataByIdentifier.ConfirmParams> positiveConfirms = new List<ReadDataByIdentifier.ConfirmParams>();

        /// <summary>
        /// Passes false in the position where ReadDtcInformationTask passes the request's
        /// SuppressPositiveResponse flag.
        /// </summary>
        public ReadDataByIdentifierTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, ushort[] dataIdentifiers, int priority)
            : base(appLayer, sa, ta, taType, false, priority)
        {
            this.dataIdentifiers = dataIdentifiers;
        }

        public ReadDataByIdentifier.ConfirmParams SinglePositiveConfirm
        {
            get
            {
                lock (Lock)
                {
                    // SingleOrDefault gives null while no confirm has been stored, and throws
                    // InvalidOperationException once two or more are stored, such as two nodes
                    // answering a functional request.
                    return positiveConfirms.SingleOrDefault();
                }
            }
        }

        protected override IServiceBase GetService(IDiagnosticServices services)
        {
            return services.ReadDataByIdentifier;
        }

        protected override void SendRequest(IServiceBase service)
        {
            ((IReadDataByIdentifier)service).Request(new ReadDataByIdentifier.RequestParams
            {
                AddressInfo = AddressInfo,
                DataIdentifier = dataIdentifiers
            });
        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            var confirm = parameters as ReadDataByIdentifier.ConfirmParams;
            // A confirm of another type is not stored, and false is returned for it.
            if (confirm == null)
            {
                return false;
            }

            lock (Lock)
            {
                positiveConfirms.Add(confirm);
            }

            return true;
        }
    }
}
