/*
 * Guard helpers for preconditions, postconditions, invariants and assertions inside a method. Each
 * method tests a boolean or a null reference. When the test fails, it builds an exception carrying
 * the formatted message, passes it to log.Both.Fatal on the caller's DoubleLog and throws the
 * result. Require methods raise argument exceptions that name the input parameter, and Ensure
 * methods raise InvalidOperationException with an "Out parameter" or "Return value" prefix.
 * Message text is formatted with string.Format only when a check fails.
 */
using System;

using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Checking
{
    internal static class Check
    {
        /// <summary>
        /// Precondition on an input. On failure, the text built from format and args becomes an
        /// ArgumentException tagged with inputParamName.
        /// </summary>
        internal static void Require(DoubleLog log, bool assertion, string inputParamName, string format, params object[] args)
        {
            if (!assertion)
                throw log.Both.Fatal(new ArgumentException(string.Format(format, args), inputParamName));
        }

        /// <summary>
        /// Postcondition on an out parameter. The name goes in front of the caller's text:
        /// outputParamName "count" with format "must be even" gives "Out parameter invalid.
        /// Parameter name: count. must be even".
        /// </summary>
        internal static void Ensure(DoubleLog log, bool assertion, string outputParamName, string format, params object[] args)
        {
            if (!assertion)
                throw log.Both.Fatal(new InvalidOperationException(string.Format("Out parameter invalid. Parameter name: {0}. {1}", outputParamName, string.Format(format, args))));
        }
        /// <summary>
        /// Overload without a parameter name, used to check a method's return value.
        /// </summary>
        internal static void Ensure(DoubleLog log, bool assertion, string format, params object[] args)
        {
            if (!assertion)
                throw log.Both.Fatal(new InvalidOperationException(string.Format("Return value invalid. {0}", string.Format(format, args))));
        }
        /// <summary>
        /// The caller computes assertion itself, for example by comparing the two values.
        /// initialValue and finalValue are only formatted into the message.
        /// </summary>
        internal static void Invariant(DoubleLog log, bool assertion, object initialValue, object finalValue, string dataName)
        {
            if (!assertion)
                throw log.Both.Fatal(new InvalidOperationException(string.Format("Unexpected value change for {0}. Initial value: {1}. Final value: {2}.", dataName, initialValue, finalValue)));
        }

        /// <summary>
        /// General check inside a method body. It raises InvalidOperationException with only the
        /// caller's message.
        /// </summary>
        internal static void Assert(DoubleLog log, bool assertion, string format, params object[] args)
        {
            if (!assertion)
                throw log.Both.Fatal(new InvalidOperationException(string.Format(format, args)));
        }

        /// <summary>
        /// Same roles as the outer methods, but the condition is a null test on the given
        /// reference.
        /// </summary>
        internal static class NotNull
        {
            internal static void Require(DoubleLog log, object inputParam, string inputParamName)
            {
                if (inputParam == null)
                    throw log.Both.Fatal(new ArgumentNullException(inputParamName));
            }

            internal static void Ensure(DoubleLog log, object outputParam, string outputParamName)
            {
                if (outputParam == null)
                    throw log.Both.Fatal(new InvalidOperationException(string.Format("Out parameter is null. Parameter name: {0}.", outputParamName)));
            }
            internal static void Ensure(DoubleLog log, object returnValue)
            {
                if (returnValue == null)
                    throw log.Both.Fatal(new InvalidOperationException("Return value is null."));
            }

            /// <summary>
            /// Reports a null reference as NullReferenceException carrying the caller's message,
            /// while the Ensure overloads use InvalidOperationException.
            /// </summary>
            internal static void Assert(DoubleLog log, object reference, string format, params object[] args)
            {
                if (reference == null)
                    throw log.Both.Fatal(new NullReferenceException(string.Format(format, args)));
            }
        }

        internal class CastNotNull
        {
            /// <summary>
            /// A null inputParam is reported as "Parameter is not a typeName", so the result of an
            /// as-cast can be passed straight in.
            /// </summary>
            internal static void Require(DoubleLog log, object inputParam, string typeName, string inputParamName)
            {
                if (inputParam == null)
                    throw log.Both.Fatal(new ArgumentException(string.Format("Parameter is not a {0}", typeName), inputParamName));
            }
        }

        internal class IsValidType
        {
            /// <summary>
            /// Passes when the runtime type equals type or derives from it. A class that only
            /// implements type as an interface fails, because IsSubclassOf does not follow
            /// interfaces. inputParam must not be null, since GetType is called on it.
            /// </summary>
            internal static void Require(DoubleLog log, object inputParam, Type type, string inputParamName)
            {
                if (inputParam.GetType() != type && !inputParam.GetType().IsSubclassOf(type))
                    throw log.Both.Fatal(new ArgumentException(string.Format("Parameter is not a {0}", type.Name), inputParamName));
            }
        }

        internal static class InRange
        {
            /// <summary>
            /// Range check on an argument. actualValue is stored in the
            /// ArgumentOutOfRangeException, so it appears in the logged message.
            /// </summary>
            internal static void Require(DoubleLog log, bool assertion, string inputParamName, object actualValue, string format, params object[] args)
            {
                if (!assertion)
                    throw log.Both.Fatal(new ArgumentOutOfRangeException(inputParamName, actualValue, string.Format(format, args)));
            }

            internal static void Ensure(DoubleLog log, bool assertion, string outputParamName, object actualValue, string format, params object[] args)
            {
                if (!assertion)
                    throw log.Both.Fatal(new InvalidOperationException(string.Format("Out parameter is out of range. {0} Parameter name: {1}. Actual value was {2}.", string.Format(format, args), outputParamName, actualValue)));
            }
            /// <summary>
            /// Return-value overload. The message gives the caller's text first, then the actual
            /// value.
            /// </summary>
            internal static void Ensure(DoubleLog log, bool assertion, object actualValue, string format, params object[] args)
            {
                if (!assertion)
                    throw log.Both.Fatal(new InvalidOperationException(string.Format("Return value is out of range. {0} Actual value was {1}.", string.Format(format, args), actualValue)));
            }
        }

        internal static class AsExpected
        {
            /// <summary>
            /// Compares nothing itself. The caller supplies assertion, and expectedValue and
            /// actualValue only appear in the message.
            /// </summary>
            internal static void Assert(DoubleLog log, bool assertion, object expectedValue, object actualValue, string format, params object[] args)
            {
                if (!assertion)
                    throw log.Both.Fatal(new InvalidOperationException(string.Format("Unexpected value. {0} Expected value: {1}. Actual value: {2}.", string.Format(format, args), expectedValue, actualValue)));
            }
        }
    }
}
