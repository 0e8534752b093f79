using System;
using System.Linq;

namespace Torronix.ApciPlus.Error
{
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Rp1210;

    /// <summary>
    /// An exception class that allows reporting errors based on strongly typed RP 1210 error codes.
    /// </summary>
    public class Rp1210Exception : Exception
    {
        /// <summary>
        /// The value indicating that there is no sub error code available when the respective value of a <see cref="Rp1210Exception"/> instance is retrieved.
        /// </summary>
        public const int NoSubErrorCodeAvailable = -1;

        /// <summary>
        /// The value indicating that there is no description available when the respective value of a <see cref="Rp1210Exception"/> instance is retrieved.
        /// </summary>
        public const string NoDescriptionAvailable = "";

        /// <summary>
        /// The RP1210 function that caused the error.
        /// </summary>
        private Rp1210Function function;

        /// <summary>
        /// The error code returned by the RP 1210 function that has been processed.
        /// </summary>
        private ErrorCodes errorCode;

        /// <summary>
        /// The adapter providing the service affected by the error.
        /// </summary>
        private IAdapter adapter;

        /// <summary>
        /// The sub error code if available.
        /// </summary>
        private int subErrorCode = NoSubErrorCodeAvailable;

        /// <summary>
        /// The description of the error (if any).
        /// </summary>
        private string description = NoDescriptionAvailable;

        /// <summary>
        /// The description of a problem that caused the exception.
        /// </summary>
        private string problem = "";

        /// <summary>
        /// Initializes a new instance of the Rp1210Exception class.
        /// </summary>
        /// <param name="function">The RP1210 function that returned the error code.</param>
        /// <param name="errorCode">The value of the error code returned by the RP 1210 function.</param>
        /// <param name="rp1210">The RP1210 connection object that has processed the failed function call.</param>
        /// <param name="adapter">The adapter providing the service requested from RP 1210.</param>
        public Rp1210Exception(Rp1210Function function, ErrorCodes errorCode, IRp1210Connection rp1210, IAdapter adapter)
            : base()
        {
            this.function = function;
            this.errorCode = errorCode;
            this.adapter = adapter;

            // Runs after the fields are set because the lookup passes this.errorCode to the driver
            // and reads this.adapter for the adapter-specific handling.
            ExtractErrorInfo(rp1210);
        }

        /// <summary>
        /// Initializes a new instance of the Rp1210Exception class.
        /// </summary>
        /// <param name="function">The RP1210 function that returned the error code.</param>
        /// <param name="errorCode">The value of the error code returned by the RP 1210 function.</param>
        /// <param name="rp1210">The RP1210 connection object that has processed the failed function call.</param>
        /// <param name="adapter">The adapter providing the service requested from RP 1210.</param>
        public Rp1210Exception(Rp1210Function function, short errorCode, IRp1210Connection rp1210, IAdapter adapter)
            : this(function, (ErrorCodes)errorCode, rp1210, adapter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Rp1210Exception class.
        /// </summary>
        /// <param name="function">The RP1210 function that was processed.</param>
        /// <param name="adapter">The adapter providing the service requested from RP 1210.</param>
        /// <param name="problem">A description of the problem in mnemonic language.</param>
        public Rp1210Exception(Rp1210Function function, IAdapter adapter, string problem)
        {
            this.function = function;
            // NO_ERROR makes Message take the problem branch, so the function and problem text are
            // reported instead of an error code.
            this.errorCode = ErrorCodes.NO_ERROR;
            this.adapter = adapter;
            this.problem = problem;

            // A null problem is replaced by an empty string so the message formatting and the
            // problem comparison in Equals stay consistent.
            if (this.problem == null)
            {
                this.problem = "";
            }
        }

        /// <summary>
        /// Initializes a new instance of the Rp1210Exception class.
        /// </summary>
        /// <param name="function">The RP1210 function that was processed.</param>
        /// <param name="adapter">The adapter providing the service requested from RP 1210.</param>
        /// <param name="inner">An exception detected during the processing of the RP 1210 function.</param>
        public Rp1210Exception(Rp1210Function function, IAdapter adapter, Exception inner)
            : base(null, inner)
        {
            this.function = function;
            // NO_ERROR routes Message to the fixed problem text, which points the reader to the
            // inner exception.
            this.errorCode = ErrorCodes.NO_ERROR;
            this.adapter = adapter;
            this.problem = "RP1210 access error (see inner exception for details).";
        }

        /// <summary>
        /// Initializes a new instance of the Rp1210Execption class.
        /// </summary>
        /// <param name="rp1210Function">The RP1210 function the error occurs in.</param>
        /// <param name="errorCode">The error code as defined in RP1210.</param>
        /// <param name="adapter">The adapter providing the service the error occured in.</param>
        /// <param name="errorDescription">The description of the error as defined in RP1210.</param>
        public Rp1210Exception(Rp1210Function rp1210Function, short errorCode, IAdapter adapter, string errorDescription)
        {
            // No driver lookup is made here, so the sub error code stays at
            // NoSubErrorCodeAvailable and the description is taken as given, which may be null.
            this.function = rp1210Function;
            this.errorCode = (ErrorCodes)errorCode;
            this.adapter = adapter;
            this.description = errorDescription;
        }

        /// <summary>
        /// Gets the error or problem message.
        /// </summary>
        public override string Message
        {
            get
            {
                // Zero is taken as "no RP1210 error"; every constructor that has no driver code
                // stores NO_ERROR.
                if (this.errorCode == 0)
                {
                    return this.GetProblemMessage();
                }

                return this.GetRp1210ErrorMessage();
            }
        }

        /// <summary>
        /// Creates an error message for problems that are not errors indicated by RP1210.
        /// </summary>
        /// <returns>An error message containing the function and the reason for the exception.</returns>
        private string GetProblemMessage()
        {
            return string.Format("Error in {0}: {1}", this.Function, this.problem);
        }

        /// <summary>
        /// Creates an error message for problems that are errors indicated by RP1210.
        /// </summary>
        /// <returns>An error message containing the function as well as the error code and description.</returns>
        private string GetRp1210ErrorMessage()
        {
            // The cast to short prints the raw code in four hex digits, e.g. "ClientConnect
            // returned ... (0x0080)" for code 128.
            string message = string.Format("{0} returned {1} (0x{2:x4})", this.Function, this.ErrorCode, (short)this.ErrorCode);
            // The sub error is shown only if GetLastErrorMsg succeeded, e.g. 5 shows as "
            // subError=0x00000005".
            if (this.SubErrorCode != NoSubErrorCodeAvailable)
            {
                message += string.Format(" subError=0x{0:x8}", this.SubErrorCode);
            }

            // Description may be null when it was passed in directly; it is appended only if it
            // has text.
            if (!string.IsNullOrEmpty(this.Description))
            {
                message += string.Format(" \"{0}\"", this.Description);
            }

            return message;
        }

        /// <summary>
        /// Gets the RP1210 function that has been processed.
        /// </summary>
        public Rp1210Function Function
        {
            get
            {
                return this.function;
            }
        }

        /// <summary>
        /// Gets the RP1210 error code of the error that has occurred.
        /// </summary>
        public ErrorCodes ErrorCode
        {
            get
            {
                return this.errorCode;
            }
        }

        /// <summary>
        /// Gets the sub error code of the error that has occurred if any.
        /// </summary>
        public int SubErrorCode
        {
            get
            {
                return this.subErrorCode;
            }
        }

        /// <summary>
        /// Gets the description of the error that has occurred if any.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }
        }

        /// <summary>
        /// Gets the adapter providing the service that was affected by the error.
        /// </summary>
        public IAdapter Adapter
        {
            get
            {
                return this.adapter;
            }
        }

        /// <summary>
        /// Compares two RP1210Exception objects and indicates if they are equal.
        /// </summary>
        /// <param name="obj">to compare the instance with.</param>
        /// <returns>true if the objects are equal; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            Rp1210Exception other = obj as Rp1210Exception;
            if (other == null)
            {
                return false;
            }

            // Adapters must both be null or both be set; only then is Equals called on the
            // adapter.
            if ((this.adapter == null && other.Adapter != null)
                || (this.adapter != null && other.Adapter == null))
            {
                return false;
            }

            if (this.adapter != null && !this.adapter.Equals(other.Adapter))
            {
                return false;
            }

            // Inner exceptions are compared the same way, by presence first and then by Equals.
            if ((this.InnerException == null && other.InnerException != null)
                || (this.InnerException != null && other.InnerException == null))
            {
                return false;
            }

            if (this.InnerException != null && !this.InnerException.Equals(other.InnerException))
            {
                return false;
            }

            return this.function == other.Function
                && this.errorCode == other.ErrorCode
                && this.subErrorCode == other.SubErrorCode
                && this.description == other.Description
                && this.problem == other.problem;
        }

        /// <summary>
        /// Gets the hash code of the RP1210Exception object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Only fields compared in Equals are hashed, so equal instances always get equal hash
            // codes.
            return this.function.GetHashCode() ^ this.errorCode.GetHashCode() ^ this.subErrorCode.GetHashCode();
        }

        /// <summary>
        /// Extracts sub error code and description from the RP1210 error by calling the
        /// GetLastErrorMsg function.
        /// </summary>
        /// <param name="rp1210">The RP120 client interface from which GetLastErrorMsg is called.</param>
        private void ExtractErrorInfo(Torronix.ApciPlus.Rp1210.IRp1210Connection rp1210)
        {
            // Without a connection there is nothing to query, so the sub error code and
            // description keep their defaults.
            if (rp1210 == null)
            {
                return;
            }

            Exception exc = null;

            short result = 0;

            // The last-error query runs first because it yields both the sub error code and a
            // description.
            try
            {
                int subErrorCode;
                string description;
                result = rp1210.GetLastErrorMsg((short)this.errorCode, out subErrorCode, out description);
                if (result == 0)
                {
                    // The sub error code and description are taken only on a zero result;
                    // otherwise the defaults stay.
                    this.subErrorCode = subErrorCode;

                    if (description != null)
                    {
                        this.description = description;
                    }
                }
            }
            catch (Exception e)
            {
                exc = e;
            }

            // If the query threw or returned nonzero, the plain error message lookup is tried,
            // which gives a description but no sub error code.
            if (exc != null || result != 0)
            {
                try
                {
                    // Ignore result of ClientGetErrorMsg. The result (and the output parameter) will remain unchanged
                    // if there is no information available. The description will remain empty in that case.
                    string description;
                    if (rp1210.Rp1210.GetErrorMsg((short)this.errorCode, out description) == 0)
                    {
                        if (description != null)
                        {
                            this.description = description;
                        }
                    }
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }

            // Special treatment for Torronix adapters
            if (exc == null && this.adapter is ITorronixAdapter)
            {
                ITorronixAdapter torronixAdapter = this.adapter as ITorronixAdapter;
                try
                {
                    if (torronixAdapter.GetAdapterType(null) == AdapterType.Uwa88890020
                        || torronixAdapter.GetAdapterType(null) == AdapterType.Vocom88890300)
                    {
                        // This is special for UWA 88890020, as the original error string from the driver is
                        // overwritten by PassThroughSoftware - but our enhanced description is appended.
                        if (result == 0)
                        {
                            string overwrittenRp1210Description;
                            result = rp1210.Rp1210.GetErrorMsg((short)this.errorCode, out overwrittenRp1210Description);
                            if (result == 0)
                            {
                                // The driver text comes first and the earlier description follows
                                // in parentheses, e.g. "X (Y)"; identical texts are not repeated.
                                if (overwrittenRp1210Description != null && overwrittenRp1210Description != this.description)
                                {
                                    overwrittenRp1210Description += string.Format(" ({0})", this.description);
                                    this.description = overwrittenRp1210Description;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Probably RP1210 not implemented correctly. Just ignore adapter specific features.
                }
            }
        }
    }
}
