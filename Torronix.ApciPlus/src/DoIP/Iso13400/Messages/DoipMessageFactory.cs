/*
 * Turns a received byte range into the typed message for its payload type. The range is first
 * tested with IsCompleteMessage, then copied into a GenericMessage, which validates only the
 * header so the type can be read. The copied bytes then go to the matching typed constructor,
 * which checks type and minimum payload length and trims anything past the declared payload.
 * Returns null when the range is incomplete or the type has no case.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal static class DoipMessageFactory
    {
        public static DoipMessageBase CreateMessage(byte[] bytes, uint startIndex, uint length)
        {
            // A buffer holding only part of a message returns null here before any header
            // validation runs.
            if (!DoipMessageBase.IsCompleteMessage(bytes, startIndex, length)) {return null;} 

            // Copying first means typed constructors see offsets starting at zero, whatever
            // startIndex was.
            var genericMessage = new GenericMessage(bytes, startIndex, length);
            switch (genericMessage.PayloadType)
            {
                case PayloadType.GenericDoipHeaderNegativeAck:
                    return new GenericDoipHeaderNegativeAck(genericMessage.Bytes);
                case PayloadType.VehicleIdentificationRequest:
                    return new VehicleIdentificationRequest(genericMessage.Bytes);
                case PayloadType.VehicleIdentificationRequestEid:
                    return new VehicleIdentificationRequestWithEid(genericMessage.Bytes);
                case PayloadType.VehicleIdentificationRequestVin:
                    return new VehicleIdentificationRequestWithVin(genericMessage.Bytes);
                case PayloadType.VehicleIdentificationResponse:
                    return new VehicleIdentificationResponse(genericMessage.Bytes);
                case PayloadType.RoutingActivationRequest:
                    return new RoutingActivationRequest(genericMessage.Bytes);
                case PayloadType.RoutingActivationResponse:
                    return new RoutingActivationResponse(genericMessage.Bytes);
                case PayloadType.AliveCheckRequest:
                    return new AliveCheckRequest(genericMessage.Bytes);
                case PayloadType.AliveCheckResponse:
                    return new AliveCheckResponse(genericMessage.Bytes);
                case PayloadType.DoIPEntityStatusRequest:
                    return new DoipEntityStatusRequest(genericMessage.Bytes);
                case PayloadType.DoIPEntityStatusResponse:
                    return new DoipEntityStatusResponse(genericMessage.Bytes);
                case PayloadType.DiagnosticPowerModeInformationRequest:
                    return new DiagnosticPowerModeInformationRequest(genericMessage.Bytes);
                case PayloadType.DiagnosticPowerModeInformationResponse:
                    return new DiagnosticPowerModeInformationResponse(genericMessage.Bytes);
                case PayloadType.DiagnosticMessage:
                    return new DiagnosticMessage(genericMessage.Bytes);
                case PayloadType.DiagnosticMessagePositiveAck:
                    return new DiagnosticMessagePositiveAck(genericMessage.Bytes);
                case PayloadType.DiagnosticMessageNegativeAck:
                    return new DiagnosticMessageNegativeAck(genericMessage.Bytes);
                case PayloadType.AuthenticationRequest:
                    return new AuthenticationRequest(genericMessage.Bytes);
                case PayloadType.AuthenticationResponse:
                    return new AuthenticationResponse(genericMessage.Bytes);
                // Types without a case, including unknown values, also give null, so a null result
                // does not say whether input was incomplete or unsupported.
                default:
                    return null;
            }
        }
    }
}
