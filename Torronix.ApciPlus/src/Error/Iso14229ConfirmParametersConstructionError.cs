/**
 * @cond DOXYGEN_SKIP
 */

using System;


namespace Torronix.ApciPlus.Error {

	public class Iso14229ConfirmParametersConstructionError : Exception {
		/// <summary>
		/// The constructors are internal, so only this assembly raises the error, with a message
		/// and an optional inner cause.
		/// </summary>
		internal Iso14229ConfirmParametersConstructionError(string message) : base(message) {}
		internal Iso14229ConfirmParametersConstructionError(string message, Exception inner) : base(message, inner) {}
	}

} // namespace
/**
 * @endcond
 */
