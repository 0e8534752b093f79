/*
 * Base parameter types for application-layer service primitives. PrimitiveParams carries the
 * AddressInfo shared by requests and confirmations. BaseRequestParams makes each request type
 * serialize itself into a byte message that starts with a given SI byte. BaseConfirmParams holds a
 * decoded response's SI, Result and optional sub-function. Service-specific confirmation
 * constructors call the static MessageTooShort and MessageContentInvalid helpers while parsing,
 * and these log and throw an Iso14229ConfirmParametersConstructionError.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;
#pragma warning disable 1591     // disable the warning about not having comments in the planned code

namespace Torronix.ApciPlus.Communication.ApplicationLayerBase
{
    /// <summary>
    /// Serializable. The parameterless constructor leaves AddressInfo at its default value.
    /// </summary>
    [Serializable]
    public class PrimitiveParams
    {
        public AI AddressInfo;

        public PrimitiveParams() { }
        public PrimitiveParams(AI ai) { AddressInfo = ai; }
    }

    public class BaseConfirmParams : PrimitiveParams
    {
        public BaseConfirmParams(AI ai, byte si, Result result, byte? subFunction)
            : base(ai)
        {
            SI = si;
            Result = result;
            SubFunction = subFunction;
        }

        public byte SI { get; set; }
        public Result Result { get; set; }
        public byte? SubFunction { get; set; }

        #region Parameter Validation

        /// <summary>
        /// Always throws, so a confirmation constructor that calls it after a failed length check
        /// never reaches the byte reads that follow.
        /// </summary>
        internal static void MessageTooShort(int length, string iso14229ParameterName)
        {
            DoubleLog log = new DoubleLog(typeof(BaseConfirmParams));
            string errorMessage = string.Format("Message too short ({0} bytes) to hold ISO 14229 response parameter \"{1}\".", length, iso14229ParameterName);
            throw log.Both.Error(new Iso14229ConfirmParametersConstructionError(errorMessage));
        }

        internal static void MessageContentInvalid(string text)
        {
            DoubleLog log = new DoubleLog(typeof(BaseConfirmParams));
            throw log.Both.Error(new Iso14229ConfirmParametersConstructionError(text));
        }

        #endregion // Parameter Validation


    }

    public abstract class BaseRequestParams : PrimitiveParams
    {
        public bool SuppressPositiveResponse;
        /// <summary>
        /// Builds the full request bytes with SI as the first byte. Each subclass decides how
        /// SuppressPositiveResponse changes the rest.
        /// </summary>
        public abstract byte[] GetMessage(byte SI);

    }

    public class NegativeConfirmParams : BaseConfirmParams
    {
        public byte NegativeResponseSI = 0x7f;
        public byte responseCode;

        public NegativeConfirmParams() : base(default(AI), 0, Result.Negative, null) { Result = Result.Negative; }
        /// <summary>
        /// messageData[1] becomes SI and messageData[2] the response code, so bytes 7F 22 31 give
        /// SI 0x22 and code 0x31. Index 0 is not read, and at least three bytes are needed.
        /// </summary>
        public NegativeConfirmParams(AI ai, byte[] messageData) : base(ai, messageData[1], Result.Negative, null) { responseCode = messageData[2]; }

        /// <summary>
        /// Prints AddressInfo.SA and SI in hex and casts responseCode to NegativeResponseCode, so
        /// an enum name is shown where one is defined.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Negative response from {0:x}(h) SI: {1:x}(h) Code: {2}",
                AddressInfo.SA, SI, (NegativeResponseCode)responseCode);
        }
    }

    public class ReqConfirmParams : BaseConfirmParams
    {
        private Exception exception;

        public ReqConfirmParams(AI ai, byte si, Result result) : base(ai, si, result, null) { }

        /// <summary>
        /// Keeps the exception that made the request fail, exposed read-only through Exception.
        /// </summary>
        public ReqConfirmParams(AI ai, byte si, Result result, Exception exception) : base(ai, si, result, null) { this.exception = exception; }

        public Exception Exception
        {
            get { return exception; }
        }
    }
}
