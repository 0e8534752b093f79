/*
 * Reports a parameter that could not be merged from its Tea2 and Tea2Plus readouts because at
 * least one side failed. Both sides are kept: each pair holds either the parameter that was read
 * or the error for it, and Type says which architecture failed.
 */
namespace Torronix.ApciPlus.Error {
    using System;
    using Torronix.ApciPlus.Architecture.Entities;

    /// <summary>
    /// Exception thrown when a Tea2 and a Tea2Plus result for one parameter cannot be merged
    /// </summary>
    public class MergeException : ParameterException {
        /// <summary>
        /// The inner exception is the failing side's error; when both sides failed there is no
        /// single inner exception and both errors stay in the pairs.
        /// </summary>
        internal MergeException(MixedPair tea2Pair, MixedPair tea2PlusPair, IParameterId parameterId, MergeExceptionType type)
            : base(parameterId, GetInner(tea2Pair, tea2PlusPair, type)) {
            Tea2Pair = tea2Pair;
            Tea2PlusPair = tea2PlusPair;
            Type = type;
        }

        private static Exception GetInner(MixedPair tea2Pair, MixedPair tea2PlusPair, MergeExceptionType type) {
            switch (type) {
                case MergeExceptionType.Tea2Error:
                    return tea2Pair.Exception;
                case MergeExceptionType.Tea2PlusError:
                    return tea2PlusPair.Exception;
                default:
                    return null;
            }
        }

        public MixedPair Tea2Pair {
            get;
            private set;
        }

        public MixedPair Tea2PlusPair {
            get;
            private set;
        }

        public MergeExceptionType Type {
            get;
            private set;
        }
    }
}
