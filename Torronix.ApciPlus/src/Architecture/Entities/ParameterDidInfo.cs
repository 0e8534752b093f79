/*
 * Fixed record that ties a parameter code to its two-byte DID and its data length in bytes; the
 * constructor sets all three values through private setters.
 */
using System;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Entities
{
    /// <summary>
    /// Basic structure holding parameter code, DID and byte[] length.
    /// </summary>
	[Serializable()]
    public class ParameterDidInfo : IParameterDidInfo
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parameterCode">The parameter code.</param>
        /// <param name="did">The 2-byte DID.</param>
        /// <param name="dataSize">The size of data in byte[] format.</param>
        public ParameterDidInfo(string parameterCode, ushort did, uint dataSize)
        {
            // No checks are made: a null code or a zero size is stored as given.
            this.ParameterCode = parameterCode;
            // DID is a ushort, so the value always fits in two bytes.
            this.DID = did;
            this.DataSize = dataSize;
        }

        /// <summary>
        /// The parameter code as specified in the relevant parameter database.
        /// </summary>
        public string ParameterCode { get; private set; }

        /// <summary>
        /// The 2-byte DID.
        /// </summary>
        public ushort DID { get; private set; }

        /// <summary>
        /// The number of bytes containing the data.
        /// </summary>
        public uint DataSize { get; private set; }
    }
}
