/*
 * Maps APCI library errors to the adapter exceptions exposed to API clients.
 * GetExceptionFromApciError tests an error in a fixed order (key off, adapter busy, connect
 * failure, then routine failures by control type) and wraps anything else in ApciException.
 * GetParameterResultExceptions walks the errors of a parameter result, converts each one's inner
 * exception through GetParameterException and keys the result by parameter code. The source nodes
 * given at construction go into the partial-fail and value-conflict exceptions so those can
 * resolve node ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.Apis.ServicesGateway.Extensions;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2;
using Torronix.ApciPlus.Tea2Plus.Entities;
using ParameterException = Torronix.ApciPlus.Error.ParameterException;
using ApciParameterPartialFailException = Torronix.ApciPlus.Error.ParameterPartialFailException;
using ApciParameterValueConflictException = Torronix.ApciPlus.Error.ParameterValueConflictException;
using ParameterPartialFailExceptionAdapterException = Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions.ParameterPartialFailException;
using ParameterReaderException = Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions.ParameterReaderException;
using ParameterValueConflictExceptionAdapterException = Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions.ParameterValueConflictException;
using RoutineResultException = Torronix.ApciPlus.Error.RoutineResultException;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    /// <summary>
    ///     This class handles transformation of APCI exceptions to messages exceptions that will be present to the API
    ///     clients.
    /// </summary>
    internal class ApciConverterExtensions : IApciConverterExtensions
    {
        /// <summary>
        /// Never null, because the constructor substitutes an empty list; with an empty list,
        /// Tea2Plus node ids resolve to null in the exceptions built from it.
        /// </summary>
        private readonly List<Node> sourceNodes;

        public ApciConverterExtensions(List<Node> sourceNodes = null)
        {
            this.sourceNodes = sourceNodes ?? new List<Node>();
        }

        public Exception GetExceptionFromApciError(Exception ex)
        {
            // Only the key-off reason is handled here; other no-DSR reasons go on to the later
            // checks. The new exception carries the inner exception, not ex itself.
            if (ex is ApciNoDsrException apciException
             && apciException.ReasonForNoDsr.Reason == ApciDef.NoDsrReason.ApciNoDsrReasonKeyOff)
            {
                return new AdapterKeyOffException("Unable to establish connection with adapter due to key OFF.", ex.InnerException);
            }

            // This runs before the ConnectException check, so a ConnectException whose inner
            // Rp1210 error is connection-in-use or adapter-reserved becomes AdapterBusyException
            // rather than AdapterConnectionException.
            if (ex.InnerException is Rp1210Exception rp1210InnerException)
            {
                if (rp1210InnerException.ErrorCode == ErrorCodes.ErrConnectionInUse
                    || rp1210InnerException.ErrorCode == ErrorCodes.ErrAdapterReserved)
                {
                    return new AdapterBusyException("Unable to establish connection with adapter as it is already being used by another connection.", rp1210InnerException);
                }
            }

            if (ex is ConnectException)
            {
                return GetConnectExeption(ex);
            }

            // The three routine checks each match one control type; a RoutineResultException with
            // any other control type falls through to the generic ApciException. Start and result
            // failures carry ActualValue, stop failures only the message.
            if (ex is RoutineResultException routineResultException
             && routineResultException.ControlType == RoutineControlType.startRoutine)
            {
                return new FailureToStartRoutineException(routineResultException.ActualValue);
            }

            if (ex is RoutineResultException stopRoutineResultExcpetion
             && stopRoutineResultExcpetion.ControlType == RoutineControlType.stopRoutine)
            {
                return new FailureToStopRoutineException(stopRoutineResultExcpetion.Message);
            }

            if (ex is RoutineResultException runningRoutineResultExcpetion
                && runningRoutineResultExcpetion.ControlType == RoutineControlType.requestRoutineResults)
            {
                return new RoutineExecutionException(runningRoutineResultExcpetion.ActualValue);
            }

            // ex.ToString() puts the type, message, inner exceptions and stack trace into the
            // message.
            return new ApciException(ex.ToString(), ex);
        }

        private AdapterConnectionException GetConnectExeption(Exception ex)
        {
            // Without an Rp1210 inner error the full text of ex becomes the message; with one,
            // only its error code is appended to "Failed to connect: ".
            if (ex.InnerException is not Rp1210Exception rp1210Ex)
            {
                return new AdapterConnectionException(ex.ToString(), ex);
            }

            return new AdapterConnectionException("Failed to connect: " + rp1210Ex.ErrorCode, ex);
        }

        public Dictionary<string, Exception> GetParameterResultExceptions(IParameterResults results)
        {
            Dictionary<string, Exception> paramExceptionMap = new Dictionary<string, Exception>();
            // Null entries are skipped, and the converter is given each error's inner exception
            // rather than the error itself. Add throws ArgumentException if two errors share a
            // parameter code.
            foreach (ParameterException paramException in results.Errors)
            {
                if (paramException != null)
                {
                    Exception exConvFromAdapter = GetParameterException(paramException.InnerException);
                    paramExceptionMap.Add(paramException.ParameterId.Code, exConvFromAdapter);
                }
            }

            return paramExceptionMap;
        }

        private Exception GetParameterException(Exception exception)
        {
            // Order matters: conflict and partial-fail results are checked first, then
            // connection-loss causes, and anything left becomes a ParameterReaderException.
            if (exception is ApciParameterValueConflictException paramValueConflictException)
            {
                return new ParameterValueConflictExceptionAdapterException(paramValueConflictException.Message, paramValueConflictException, this.sourceNodes);
            }

            if (exception is ApciParameterPartialFailException paramFailEx)
            {
                // One failed node whose root cause is a socket error or a hardware-not-responding
                // no-DSR error is enough to report the whole result as a lost connection, dropping
                // the per-node details.
                if (paramFailEx.FailedNodes.Any(failNode => failNode.Value.GetRootException() is SocketException || IsApciNoDsrException(failNode.Value.GetRootException())))
                {
                    return new AdapterConnectionException("Connection with adapter was lost. Reason: Socket exception.");
                }

                return new ParameterPartialFailExceptionAdapterException(paramFailEx.Message, paramFailEx, this.sourceNodes);
            }

            // Only a no-DSR error with reason HwNotResponding counts here. A no-DSR error with any
            // other reason falls through to the later checks.
            if (IsApciNoDsrException(exception))
            {
                return new AdapterConnectionException("Connection with adapter was lost.", exception.InnerException);
            }

            // An Rp1210 inner error counts only when the root of its chain is a SocketException,
            // and that root becomes the inner exception.
            if (exception.InnerException is Rp1210Exception rp1210Exception && rp1210Exception.GetRootException() is SocketException)
            {
                return new AdapterConnectionException("Connection with adapter was lost.", rp1210Exception.GetRootException());
            }

            if (exception is CommunicationTimeoutException or CommunicationException)
            {
                return new AdapterConnectionException("Connection with adapter was lost. Reason: communication errors.", exception.InnerException);
            }

            // The fallback keeps the message and inner exception but not the exception object
            // itself.
            return new ParameterReaderException(exception.Message, exception.InnerException);
        }

        /// <summary>
        /// Matches only the hardware-not-responding reason; it is used both for the exception
        /// itself and for the root causes of failed nodes.
        /// </summary>
        private bool IsApciNoDsrException(Exception exception)
        {
            return exception is ApciNoDsrException apciException && apciException.ReasonForNoDsr.Reason == ApciDef.NoDsrReason.ApciNoDsrReasonHwNotResponding;
        }
    }
}
