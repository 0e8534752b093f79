/*
 * Outcome of a data-link request. The parameterless constructor marks the transfer Complete with
 * no exception. The exception constructor marks it NotComplete and keeps the exception for the
 * caller. Both values are read-only once constructed.
 */
using System;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
#pragma warning disable 1591 	// disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer
{
    public class RequestResult
    {
        private TransferStatus transferStatus;
        private Exception exception;


        internal RequestResult()
        {
            this.transferStatus = Communication.Iso11898.DatalinkLayer.TransferStatus.Complete;
            this.exception = null;
        }

        internal RequestResult(Exception exception)
        {
            this.transferStatus = Communication.Iso11898.DatalinkLayer.TransferStatus.NotComplete;
            this.exception = exception;
        }

        public TransferStatus TransferStatus
        {
            get { return transferStatus; }
        }

        public Exception Exception
        {
            get { return exception; }
        }

    }
}
