/*
 * Declares three routine failure exceptions. Start and result failures hold a status byte, which
 * ApciConverterExtensions fills from the APCI error's ActualValue, and no message; stop failures
 * hold only a message.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class FailureToStartRoutineException : Exception
    {
        public byte StatusCode { get; }

        public FailureToStartRoutineException(byte statusCode)
        {
            StatusCode = statusCode;
        }
    }

    public class FailureToStopRoutineException : Exception
    {
        public FailureToStopRoutineException(string message)
            : base(message)
        {
        }
    }

    public class RoutineExecutionException : Exception
    {
        public byte StatusByte { get; }

        public RoutineExecutionException(byte statusByte)
        {
            StatusByte = statusByte;
        }
    }
}
