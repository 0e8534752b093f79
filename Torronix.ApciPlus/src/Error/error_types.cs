/*
 * Defines the shared error vocabulary. CommunicationProblem classifies failed exchanges,
 * AccessOperation and ParameterOperation say what was being attempted, and MergeExceptionType says
 * which architecture an exception belongs to. MixedPair ties a failing parameter to its
 * ParameterException, and PrvExceptionReason lists license failures.
 */
namespace Torronix.ApciPlus.Error
{
    using System;

    /// <summary>
    /// High level sort of exception
    /// </summary>
    public enum CommunicationProblem
    {
        /// <summary>
        /// No communication arrived
        /// </summary>
        ReceiveTimeout = 1, 

        /// <summary>
        /// No confirmation arrived that the message was sent. 
        /// E.g. the firewall stopped the transmission or 
        /// the reception was disturbed
        /// </summary>
        SendTimeout, 

        /// <summary>
        /// For example lack of resources
        /// </summary>
        SendError,

        /// <summary>
        /// For example an illegal answer length,
        /// This may occure from reception of bad answers
        /// </summary>
        MessageDataFormatError, 

        /// <summary>
        /// Something wrong, with eg lost segments
        /// </summary>
        NetworkLayerError, 

        /// <summary>
        /// CommunicationProblem starts at ReceiveTimeout = 1, so SendTimeout is 2 and DontKnow is
        /// 6. No member is 0, so default(CommunicationProblem) matches no named member.
        /// </summary>
        DontKnow
    }

    /// <summary>
    /// Numbered 0 to 5 in declaration order, ReadDid first.
    /// </summary>
    public enum AccessOperation
    {
        ReadDid,
        WriteDid,
        ReadAddress,
        WriteAddress,
        OnVehicleTest,
        ParameterControl
    }

    public enum ParameterOperation
    {
        ParameterDefinitionRequest,
        ParameterBindingRequest
    }

    /// <summary>
    /// The explicit values 1 and 2 leave 0 unnamed, as in CommunicationProblem.
    /// </summary>
    public enum Iso15765NetworkLayerPrimitive
    {
        Confirm = 1,
        Indication = 2
    }

    /// <summary>
    /// Each enumeration represents an exception object.
    /// </summary>
    public enum MergeExceptionType
    {
        /// <summary>
        /// Tea2Exception object.
        /// </summary>
        Tea2Error,

        /// <summary>
        /// Tea2PlusException object.
        /// </summary>
        Tea2PlusError,

        /// <summary>
        /// ParameterException object, with inner exceptions Tea2Exception and Tea2PlusExceptions
        /// </summary>
        Tea2AndTea2PlusError
    }

    /// <summary>
    /// Defines failing Tea2 or Tea2Plus parameters and the corresponding errors
    /// </summary>
    public struct MixedPair
    {
        /// <summary>
        /// Failing parameter
        /// </summary>
        public Torronix.ApciPlus.Architecture.Entities.IParameter Parameter;

        /// <summary>
        /// Exception holding the error.
        /// Exception is produced with HandleParameterError or ConcatenateParameterExceptions
        /// </summary>
        /// <see cref="Torronix.ApciPlus.Architecture.Error.DiagnosticsError.HandleParameterError(Exception exception)"/>
        /// <see cref="Torronix.ApciPlus.Architecture.Error.DiagnosticsError.ConcatenateParameterExceptions(IExceptionError sourceList, IExceptionError destinationList)"/>
        public ParameterException Exception;
    }

    /// <summary>
    /// Exception reason enumeration
    /// </summary>
    public enum PrvExceptionReason
    {
        /// <summary>
        /// Members take implicit values 0 to 3, so ErrorRetrievingLicense is the default.
        /// </summary>
        ErrorRetrievingLicense,

        LicenseNotFound,

        LicenseNotvalid,

        LicenseHasExpired

    }
}
