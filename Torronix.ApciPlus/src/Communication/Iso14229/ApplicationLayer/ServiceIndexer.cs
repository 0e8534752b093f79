/*
 * Translates a service identifier into the matching service object of an IIso14229 instance, so
 * code that holds only an identifier can reach the service. Each supported request identifier
 * returns the property of the same name. Requests without a backing service, and every response
 * identifier, throw NotSupportedException with different messages. Any value the switch does not
 * list throws ArgumentOutOfRangeException. Nothing is cached or created; each call reads the
 * property on the given services object.
 */
using System;
using Torronix.ApciPlus.Architecture.Services;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    /// <summary>
    /// Utility class to  get services from Iso14229 interface.
    /// </summary>
    internal static class ServiceIndexer
    {
        /// <summary>
        /// Membership methods
        /// </summary>
        /// <param name="services"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public static IServiceBase Get(IIso14229 services, ServiceIdentifier si)
        {
            // The switch is the only mapping. A new service on IIso14229 cannot be reached through
            // Get until a case returning it is added here; without one, its identifier falls to
            // the default branch or to one of the throwing groups.
            switch (si)
            {
                // Each case returns the property as it is, without a null check, so a services
                // object whose property is null yields null to the caller.
                case ServiceIdentifier.DiagnosticSessionControl:
                    return services.DiagnosticSessionControl;

                case ServiceIdentifier.ECUReset:
                    return services.EcuReset;

                case ServiceIdentifier.SecurityAccess:
                    return services.SecurityAccess;

                case ServiceIdentifier.CommunicationControl:
                    return services.CommunicationControl;

                case ServiceIdentifier.TesterPresent:
                    return services.TesterPresent;

                case ServiceIdentifier.ControlDTCSetting:
                    return services.ControlDTCSetting;

                case ServiceIdentifier.LinkControl:
                    return services.LinkControl;

                // The data and memory read and write services map one to one onto properties of
                // the same name.
                case ServiceIdentifier.ReadDataByIdentifier:
                    return services.ReadDataByIdentifier;

                case ServiceIdentifier.ReadMemoryByAddress:
                    return services.ReadMemoryByAddress;

                case ServiceIdentifier.ReadDataByPeriodicIdentifier:
                    return services.ReadDataByPeriodicIdentifier;

                case ServiceIdentifier.DynamicallyDefineDataIdentifier:
                    return services.DynamicallyDefineDataIdentifier;

                case ServiceIdentifier.WriteDataByIdentifier:
                    return services.WriteDataByIdentifier;

                case ServiceIdentifier.WriteMemoryByAddress:
                    return services.WriteMemoryByAddress;

                case ServiceIdentifier.ClearDiagnosticInformation:
                    return services.ClearDiagnosticInformation;

                case ServiceIdentifier.ReadDTCInformation:
                    return services.ReadDTCInformation;

                case ServiceIdentifier.InputOutputControlByIdentifier:
                    return services.InputOutputControlByIdentifier;

                case ServiceIdentifier.RoutineControl:
                    return services.RoutineControl;

                // RequestDownload, RequestFileTransfer, TransferData and RequestTransferExit are
                // mapped, but RequestUpload is in the unsupported group below.
                case ServiceIdentifier.RequestDownload:
                    return services.RequestDownload;

                case ServiceIdentifier.RequestFileTransfer:
                    return services.RequestFileTransfer;

                case ServiceIdentifier.TransferData:
                    return services.TransferData;

                case ServiceIdentifier.RequestTransferExit:
                    return services.RequestTransferExit;

                // These request identifiers are known but have no service property here. Asking
                // for one fails with a message naming the identifier, for example
                // "SI=RequestUpload is currently not supported."
                case ServiceIdentifier.ReadScalingDataByIdentifier:
                case ServiceIdentifier.RequestUpload:
                case ServiceIdentifier.AccessTimingParameter:
                case ServiceIdentifier.SecuredDataTransmission:
                case ServiceIdentifier.ResponseOnEvent:
                    throw new NotSupportedException(string.Format("SI={0} is currently not supported.", si));

                // Response identifiers, including NegativeResponse, are never resolved to
                // services. Callers must pass the request identifier; the message says the value
                // given is a response.
                case ServiceIdentifier.DiagnosticSessionControlResponse:
                case ServiceIdentifier.ECUResetResponse:
                case ServiceIdentifier.SecurityAccessResponse:
                case ServiceIdentifier.CommunicationControlResponse:
                case ServiceIdentifier.TesterPresentResponse:
                case ServiceIdentifier.ControlDTCSettingResponse:
                case ServiceIdentifier.LinkControlResponse:
                case ServiceIdentifier.ReadDataByIdentifierResponse:
                case ServiceIdentifier.ReadMemoryByAddressResponse:
                case ServiceIdentifier.ReadScalingDataByIdentifierResponse:
                case ServiceIdentifier.ReadDataByPeriodicIdentifierResponse:
                case ServiceIdentifier.DynamicallyDefineDataIdentifierResponse:
                case ServiceIdentifier.WriteDataByIdentifierResponse:
                case ServiceIdentifier.WriteMemoryByAddressResponse:
                case ServiceIdentifier.ClearDiagnosticInformationResponse:
                case ServiceIdentifier.ReadDTCInformationResponse:
                case ServiceIdentifier.InputOutputControlByIdentifierResponse:
                case ServiceIdentifier.RoutineControlResponse:
                case ServiceIdentifier.RequestDownloadResponse:
                case ServiceIdentifier.RequestFileTransferResponse:
                case ServiceIdentifier.TransferDataResponse:
                case ServiceIdentifier.RequestTransferExitResponse:
                case ServiceIdentifier.RequestUploadResponse:
                case ServiceIdentifier.NegativeResponseserviceIdentifier:
                case ServiceIdentifier.AccessTimingParameterResponse:
                case ServiceIdentifier.SecuredDataTransmissionResponse:
                case ServiceIdentifier.ResponseOnEventResponse:
                    throw new NotSupportedException(string.Format("SI={0} is a response. Responses are not supported.", si));

                // Any identifier not listed above ends here with ArgumentOutOfRangeException
                // naming the si parameter. This includes an integer cast to ServiceIdentifier that
                // has no named member.
                default:
                    throw new ArgumentOutOfRangeException(nameof(si));
            }
        }
    }
}
