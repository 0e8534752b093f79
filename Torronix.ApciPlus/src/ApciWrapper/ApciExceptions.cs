/*
 * Defines the exceptions thrown when calls into apci.dll fail, plus a small Message record. Every
 * exception fixes its text once, when it is built, from the function and return-code enums and any
 * extra detail. ApciNoDsrException adds the reason no DSR was done, and ApciStatusFailureException
 * adds the per-step failure struct when one is available. ApciException is the only type that
 * builds its text later, by overriding Message and ToString. Message turns a raw checksum byte
 * into a bool.
 */
namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// Carries the failing function, its return code and why no DSR happened. The message puts all
    /// three in by their enum names, for example "APCI function X returned Y. Z."
    /// </summary>
    public class ApciNoDsrException : System.Exception
    {
        private readonly ApciDef.ReturnCode returnCode;
        private readonly ApciDef.Function function;
        private readonly ApciDef.ReasonForNoDsr reasonForNoDsr;

        public ApciNoDsrException(ApciDef.ReturnCode returnCode, ApciDef.Function function, ApciDef.ReasonForNoDsr reasonForNoDsr)
            : base( $"APCI function {function} returned {returnCode}. {reasonForNoDsr}."){
            this.returnCode=returnCode;
            this.function = function;
            this.reasonForNoDsr = reasonForNoDsr;
        }
        public ApciDef.ReasonForNoDsr ReasonForNoDsr {
            get { return reasonForNoDsr; }
        }
        public ApciDef.Function Function {
            get { return function; }
        }
        public ApciDef.ReturnCode ReturnCode
        {
            get { return returnCode; }
        }
    }

    /// <summary>
    /// Its message always starts with the fixed "Unexpected apci.dll error" prefix, followed by the
    /// caller's text.
    /// </summary>
    internal class ApciUnexpectedErrorException : System.Exception
    {
        internal ApciUnexpectedErrorException(string message)
            : base(CreateMessage(message))
        {
        }

        private static string CreateMessage(string message)
        {
            return string.Format("{0}: {1}", "Unexpected apci.dll error", message);
        }
    }
    /// <summary>
    /// Its message always starts with the fixed "Internal apci.dll error" prefix, followed by the
    /// caller's text.
    /// </summary>
    internal class ApciInternalErrorException : System.Exception
    {
        internal ApciInternalErrorException(string message)
            : base(CreateMessage(message))
        {
        }

        private static string CreateMessage(string message)
        {
            return string.Format("{0}: {1}", "Internal apci.dll error", message);
        }
    }
    /// <summary>
    /// Exception with all failure codes (if any) returned by APCI and a message to the user.
    /// @ingroup apcno
    /// </summary>
    public class ApciException : System.Exception
    {
        private ApciDef.ReturnCode m_returnCode;
        private ApciDef.Function m_function;

        /// <summary>
        /// No message is passed to the base class; the text comes from the Message and ToString
        /// overrides below.
        /// </summary>
        internal ApciException(ApciDef.ReturnCode returnCode, ApciDef.Function function)
        {
            m_returnCode = returnCode;
            m_function = function;
        }

        /// <summary>
        /// Primary status code
        /// </summary>
        public ApciDef.ReturnCode ReturnCode
        {
            get
            {
                return this.m_returnCode;
            }
        }

        public ApciDef.Function Function
        {
            get
            {
                return this.m_function;
            }
        }

        /// <summary>
        /// Human-readable explanation of the exception.
        /// </summary>
        public override string Message
        {
            get
            {
                // Message returns ToString, and ToString does not read Message, so the two cannot
                // call each other in a loop.
                return ToString();
            }
        }

        /// <summary>
        /// Creates a formatted message naming the APCI function and its return code.
        /// </summary>
        public override string ToString()
        {
            // ToString is overridden, so its output has no exception type name and no stack trace,
            // only this sentence.
            return string.Format("APCI function {0} returned {1}.", m_function.ToString(), m_returnCode.ToString());
        }
    }

    /// <summary>
    /// Exception with all failure codes (if any) returned by APCI and a message to the user.
    /// @ingroup apcno
    /// </summary>
    public class ApciStatusFailureException : System.Exception
    {
        private ApciDef.ReturnCode returnCode;
        private ApciDef.Function function;
        private byte reason;
        private byte stepType;
        private byte stepTypeId;
        private byte lastSentCommand;
        private uint lastSentByteChunkAddress;
        
        /// <summary>
        /// Copies each field of the struct, so the exception does not depend on the struct after it
        /// is built.
        /// </summary>
        internal ApciStatusFailureException(ApciDef.ReturnCode returnCode, ApciDef.Function function, ApciDef.StatsFailureStruct statsFailureStruct)
            : base(CreateMessageFailureInfo(returnCode, function, statsFailureStruct))
        {
            this.returnCode = returnCode;
            this.function = function;
            this.reason = statsFailureStruct.reason;
            this.stepType = statsFailureStruct.stepType;
            this.stepTypeId = statsFailureStruct.stepTypeId;
            this.lastSentCommand = statsFailureStruct.lastSentCommand;
            this.lastSentByteChunkAddress = statsFailureStruct.lastSentByteChunkAddress;
        }

        /// <summary>
        /// Used when no failure struct was available. Reason, stepType, stepTypeId, lastSentCommand
        /// and lastSentByteChunkAddress all stay 0. The getters then report 0 and StepType reports
        /// APCI_STEP_PREPARATION, the same values a real failure in step 0 would give.
        /// </summary>
        internal ApciStatusFailureException(ApciDef.ReturnCode returnCode, ApciDef.Function function)
            : base(CreateMessageNoFailureInfo(returnCode, function))
        {
            this.returnCode = returnCode;
            this.function = function;
        }

        private static string CreateMessageFailureInfo(
            ApciDef.ReturnCode returnCode,
            ApciDef.Function function,
            ApciDef.StatsFailureStruct statsFailureStruct)
        {
            return string.Format(
                "APCI function {0} returned {1}. Detailed failure information: Reason {2}, StepType {3}, StepTypeId {4}, LastSentCommand {5}, LastSentByteChunkAddress {6}",
                function,
                returnCode,
                statsFailureStruct.reason,
                (ApciDef.StepType)statsFailureStruct.stepType,
                statsFailureStruct.stepTypeId,
                statsFailureStruct.lastSentCommand,
                statsFailureStruct.lastSentByteChunkAddress);
        }

        private static string CreateMessageNoFailureInfo(
            ApciDef.ReturnCode returnCode,
            ApciDef.Function function)
        {
            return string.Format(
                "APCI function {0} returned {1}. Detailed failure information was not found.",
                function,
                returnCode);
        }

        public uint LastSentByteChunkAddress
        {
            get { return lastSentByteChunkAddress; }
        }

        public byte LastSentCommand
        {
            get { return lastSentCommand; }
        }

        public byte StepTypeId
        {
            get { return stepTypeId; }
        }

        /// <summary>
        /// Converts the raw byte to Tea2.StepType by an explicit switch, not a cast. For example, a
        /// stored 4 returns APCI_STEP_WRITING_MSW.
        /// </summary>
        public Tea2.StepType StepType
        {
            get
            {
                switch (stepType)
                {
                    case 0:
                        return Tea2.StepType.APCI_STEP_PREPARATION;
                    case 1:
                        return Tea2.StepType.APCI_STEP_WRITING_DSW;
                    case 2:
                        return Tea2.StepType.APCI_STEP_COMPLETING_DSW;
                    case 3:
                        return Tea2.StepType.APCI_STEP_FLASH_ERASE_MSW;
                    case 4:
                        return Tea2.StepType.APCI_STEP_WRITING_MSW;
                    case 5:
                        return Tea2.StepType.APCI_STEP_COMPLETING_MSW;
                    case 6:
                        return Tea2.StepType.APCI_STEP_FLASH_ERASE_CSW;
                    case 7:
                        return Tea2.StepType.APCI_STEP_WRITING_CSW;
                    case 8:
                        return Tea2.StepType.APCI_STEP_COMPLETING_CSW;
                    case 9:
                        return Tea2.StepType.APCI_STEP_RESTARTING_MSW;
                    case 10:
                        return Tea2.StepType.APCI_STEP_WRITING_DST;
                }
                // Any byte above 10 lands here, so reading StepType can throw even though
                // formatting the message for the same value did not.
                throw new System.ArgumentOutOfRangeException();
            }
        }

        public byte Reason
        {
            get { return reason; }
        }

        public ApciDef.Function Function
        {
            get { return this.function; }
        }

        public ApciDef.ReturnCode ReturnCode
        {
            get { return this.returnCode; }
        }

    }

    /// <summary>
    /// Holds one received message together with its time value and whether its checksum was
    /// reported good.
    /// </summary>
    class Message
    {
        public byte[] data;
        public uint time;
        public bool isCsOk;
        public Message(byte[] data, uint time, byte csOk)
        {
            // The array reference is stored as given, so later changes to the caller's array also
            // show through data.
            this.data = data;
            this.time = time;
            // Any nonzero byte counts as a good checksum. For example, 0x01 and 0xFF both give
            // true, and only 0 gives false.
            this.isCsOk = (csOk != 0) ? true : false;
        }
    }
}
