/*
 * Maps diagnostic address information (AI) to CAN identifiers and back by handing each conversion
 * to an address format object. The formats sit in two dictionaries keyed by MessageType, one for
 * ordinary traffic and one for periodic traffic, and each has a Normal and a RemoteDiagnostic
 * entry. After a reset the four entries are normal fixed, mixed, periodic normal fixed and null
 * for periodic remote. Encoding picks the format by message type, while decoding tries Normal
 * before RemoteDiagnostic. The property setters swap formats, with null restoring the default, and
 * Clone, Equals and the adapter filter all read these same two tables.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
    /// <summary>
    /// Converter between AI and ISO 15765-2 (network layer address).
    /// </summary>
    public class Iso15765AddressConverter : IIso15765AddressConverter
    {
        #region shared instance
        /// <summary>
        /// Backs Default; it is created on the first read and reused afterwards, so a change made
        /// through Default is seen by every caller of Default.
        /// </summary>
        private static Iso15765AddressConverter instance;

        /// <summary>
        /// Gets the default <see cref="Iso15765AddressConverter"/> instance.
        /// </summary>
        /// <value>The default <see cref="Iso15765AddressConverter"/> instance.</value>
        public static Iso15765AddressConverter Default
        {
            get
            {
                if (instance == null)
                {
                    instance = new Iso15765AddressConverter();
                }
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Formats for ordinary diagnostic traffic. Its values are never null, because the
        /// constructor, the reset and both setters always store a format object, and the copy
        /// constructor only carries over what another converter holds.
        /// </summary>
        private readonly Dictionary<MessageType, IIso15765AddressFormat> addressFormats;
        /// <summary>
        /// Formats for periodic traffic. Lookups only ever read the Normal key; the
        /// RemoteDiagnostic entry is null after a reset and can be set through
        /// PeriodicRemoteDiagnosticMessageAddressFormat.
        /// </summary>
        private readonly Dictionary<MessageType, IIso15765AddressFormat> periodicAddressFormats;

        #region constructors

        internal Iso15765AddressConverter()
        {
            this.addressFormats = new Dictionary<MessageType, IIso15765AddressFormat>();
            this.periodicAddressFormats = new Dictionary<MessageType, IIso15765AddressFormat>();

            // Fills both tables, so every converter built here holds both keys in each dictionary.
            ResetToDefaultIso157652();
        }

        /// <summary>
        /// Builds new dictionaries and clones each format, so the copy can be changed without
        /// touching the source; a null entry, such as the default periodic remote one, is carried
        /// over as null instead of being cloned.
        /// </summary>
        internal Iso15765AddressConverter(Iso15765AddressConverter other)
        {
            this.addressFormats = new Dictionary<MessageType, IIso15765AddressFormat>();
            foreach (KeyValuePair<MessageType, IIso15765AddressFormat> element in other.addressFormats)
            {
                this.addressFormats.Add(element.Key, (element.Value != null) ? (IIso15765AddressFormat)element.Value.Clone() : null);
            }

            this.periodicAddressFormats = new Dictionary<MessageType, IIso15765AddressFormat>();
            foreach (KeyValuePair<MessageType, IIso15765AddressFormat> element in other.periodicAddressFormats)
            {
                this.periodicAddressFormats.Add(element.Key, (element.Value != null) ? (IIso15765AddressFormat)element.Value.Clone() : null);
            }
        }

        #endregion

        /// <summary>
        /// Resets to the ISO 15765-2 default settings.
        /// </summary>
        public void ResetToDefaultIso157652()
        {
            // The indexer replaces an existing entry, so calling this on a populated converter
            // resets it; Dictionary.Add would throw on the duplicate key instead.
            this.addressFormats[MessageType.Diagnostics] = new Iso15765NormalFixedAddressFormat();
            this.addressFormats[MessageType.RemoteDiagnostics] = new Iso15765MixedExtendedCanAddressFormat();

            this.periodicAddressFormats[MessageType.Diagnostics] = new Iso15765PeriodicNormalFixedAddressFormat();
            this.periodicAddressFormats[MessageType.RemoteDiagnostics] = null;
        }

        /// <summary>
        /// Returns a value indicating whether the AI could be converted to matching CAN data parameters. 
        /// </summary>
        /// <param name="messageType">The message type to use for the conversion.</param>
        /// <param name="ai">The AI to convert.</param>
        /// <param name="canId">The CAN identifier.</param>
        /// <param name="canData">The CAN 1st byte to append in the data contents.</param>
        /// <returns>A value indicating whether the conversion could be done.</returns>
        public bool TryGetCanIdFromAI(MessageType messageType, AI ai, out Communication.Iso11898.DatalinkLayer.Identifier canId, out byte[] canData)
        {
            // An unknown message type gives false with a default identifier and null data. With
            // the default tables the remote diagnostic type goes to the mixed format, which fails
            // unless the AI uses an address extension.
            if (this.addressFormats.ContainsKey(messageType))
            {
                return this.addressFormats[messageType].TryGetCanId(ai, out canId, out canData);
            }

            canId = new Communication.Iso11898.DatalinkLayer.Identifier();
            canData = null;
            return false;
        }

        /// <summary>
        /// Returns a value indicating whether the AI could be converted to matching CAN data parameters, taking into account periodic CanIds.
        /// </summary>
        /// <param name="messageType">The message type to use for the conversion.</param>
        /// <param name="ai">The AI to convert.</param>
        /// <param name="canId">The CAN identifier.</param>
        /// <param name="canData">The CAN 1st byte to append in the data contents.</param>
        /// <returns>A value indicating whether the conversion could be done.</returns>
        public bool TryGetPeriodicCanIdFromAI(MessageType messageType, AI ai, out Communication.Iso11898.DatalinkLayer.Identifier canId, out byte[] canData)
        {
            // Only Normal is ever looked up here, so the periodic RemoteDiagnostic entry, which
            // may be null, is never called; any other message type returns false.
            if ((messageType == MessageType.Diagnostics) && this.periodicAddressFormats.ContainsKey(messageType))
            {
                return this.periodicAddressFormats[messageType].TryGetCanId(ai, out canId, out canData);
            }
            else
            {
                canId = new Communication.Iso11898.DatalinkLayer.Identifier();
                canData = null;
                return false;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the CanId and CAN data could be converted to a matching AI.
        /// </summary>
        /// <param name="canId">The CAN identifier.</param>
        /// <param name="canData">The CAN 1st byte to append in the data contents.</param>
        /// <param name="ai">The AI.</param>
        /// <returns>A value indicating whether the conversion could be done.</returns>
        public bool TryGetAIFromCanId(Communication.Iso11898.DatalinkLayer.Identifier canId, byte[] canData, out AI ai)
        {
            // Normal is tried first, so an identifier accepted by both formats decodes as normal.
            // With the defaults the two cannot overlap: normal fixed expects 0x18DA or 0x18DB in
            // the top bits and mixed expects 0x18CC to 0x18CF.
            if (this.addressFormats.ContainsKey(MessageType.Diagnostics))
            {
                if (this.addressFormats[MessageType.Diagnostics].TryGetAI(canId, canData, out ai))
                {
                    return true;
                }
            }

            // A failed normal attempt leaves ai at its default, and the remote format's result,
            // true or false, is returned as it is.
            if (this.addressFormats.ContainsKey(MessageType.RemoteDiagnostics))
            {
                return this.addressFormats[MessageType.RemoteDiagnostics].TryGetAI(canId, canData, out ai);
            }

            ai = new AI();
            return false;
        }

        /// <summary>
        /// Returns a value indicating whether the CanId and CAN data could be converted to a matching AI, taking into account periodic CanIds.
        /// </summary>
        /// <param name="canId">The CAN identifier.</param>
        /// <param name="canData">The CAN 1st byte to append in the data contents.</param>
        /// <param name="ai">The AI.</param>
        /// <returns>A value indicating whether the conversion could be done.</returns>
        public bool TryGetPeriodicAIFromCanId(Communication.Iso11898.DatalinkLayer.Identifier canId, byte[] canData, out AI ai)
        {
            // Only the periodic Normal format decodes; the && keeps TryGetAI from running when
            // that key is absent.
            if (this.periodicAddressFormats.ContainsKey(MessageType.Diagnostics) && this.periodicAddressFormats[MessageType.Diagnostics].TryGetAI(canId, canData, out ai))
            {
                return true;
            }

            ai = new AI();
            return false;
        }

        /// <summary>
        /// Gets the ISO 15765 address filter.
        /// </summary>
        /// <value>The ISO 15765 address filter.</value>
        public Communication.IIso15765AddressFilter Iso15765AdressFilter
        {
            get
            {
                // The filter comes from the normal diagnostic format alone; the remote and
                // periodic formats add nothing to it.
                return this.DiagnosticMessageAddressFormat.Iso15765AddressFilter;
            }
        }

        /// <summary>
        /// Gets or sets the address format for a normal diagnostic message.
        /// </summary>
        /// <value>The diagnostic message address format.</value>
        public IIso15765AddressFormat DiagnosticMessageAddressFormat
        {
            get
            {
                return this.addressFormats[MessageType.Diagnostics];
            }

            set
            {
                // Null restores the default normal fixed format, which keeps the Normal entry
                // non-null for the lookups above.
                if (value != null)
                {
                    this.addressFormats[MessageType.Diagnostics] = value;
                }
                else
                {
                    this.addressFormats[MessageType.Diagnostics] = new Iso15765NormalFixedAddressFormat();
                }
            }
        }

        /// <summary>
        /// Gets or sets the address format for a remote diagnostic message.
        /// </summary>
        /// <value>The remote diagnostic message address format.</value>
        public IIso15765AddressFormat RemoteDiagnosticMessageAddressFormat
        {
            get
            {
                return this.addressFormats[MessageType.RemoteDiagnostics];
            }

            set
            {
                // Null restores the default mixed format.
                if (value != null)
                {
                    this.addressFormats[MessageType.RemoteDiagnostics] = value;
                }
                else
                {
                    this.addressFormats[MessageType.RemoteDiagnostics] = new Iso15765MixedExtendedCanAddressFormat();
                }
            }
        }

        /// <summary>
        /// Gets or sets the address format for a periodic diagnostic message.
        /// </summary>
        /// <value>The periodic diagnostic message address format.</value>
        public IIso15765AddressFormat PeriodicDiagnosticMessageAddressFormat
        {
            get
            {
                return this.periodicAddressFormats[MessageType.Diagnostics];
            }

            set
            {
                // Null restores the default periodic normal fixed format.
                if (value != null)
                {
                    this.periodicAddressFormats[MessageType.Diagnostics] = value;
                }
                else
                {
                    this.periodicAddressFormats[MessageType.Diagnostics] = new Iso15765PeriodicNormalFixedAddressFormat();
                }
            }
        }

        /// <summary>
        /// Gets or sets the address format for a periodic remote diagnostic message.
        /// </summary>
        /// <value>The periodic remote diagnostic message address format.</value>
        public IIso15765AddressFormat PeriodicRemoteDiagnosticMessageAddressFormat
        {
            get
            {
                return this.periodicAddressFormats[MessageType.RemoteDiagnostics];
            }

            set
            {
                // Unlike the other three setters, this one stores null as given, which matches the
                // reset state; the lookups never read this entry either way.
                if (value != null)
                {
                    this.periodicAddressFormats[MessageType.RemoteDiagnostics] = value;
                }
                else
                {
                    this.periodicAddressFormats[MessageType.RemoteDiagnostics] = null;
                }
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public object Clone()
        {
            // Deep copy through the copy constructor, which clones every format.
            return new Iso15765AddressConverter(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            if (this.DiagnosticMessageAddressFormat != null)
            {
                // With the default normal fixed format this yields CANID=18da.
                return this.DiagnosticMessageAddressFormat.ToString();
            }
            else
            {
                return "";
            }
        }

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Iso15765AddressConverter"/> to compare with.</param>
		/// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object other)
        {
			Iso15765AddressConverter otherIso15765AddressConverter = other as Iso15765AddressConverter;
			if (otherIso15765AddressConverter == null)
			{
				return false;
			}

			return Equals(otherIso15765AddressConverter);
        }

		/// <summary>
		/// Determines whether the specified <see cref="Iso15765AddressConverter" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The other <see cref="Iso15765AddressConverter"/> to compare with.</param>
		/// <returns><c>true</c> if the specified <see cref="Iso15765AddressConverter" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public bool Equals(Iso15765AddressConverter other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			// Equal counts, together with every key of this being found in other, mean that both
			// tables hold the same keys.
			if ((this.addressFormats.Count != other.addressFormats.Count) ||
				(this.periodicAddressFormats.Count != other.periodicAddressFormats.Count))
			{
				return false;
			}

			foreach (KeyValuePair<MessageType, IIso15765AddressFormat> keyValuePair in this.addressFormats)
			{
				if (!other.addressFormats.ContainsKey(keyValuePair.Key))
				{
					return false;
				}

				IIso15765AddressFormat addr = other.addressFormats[keyValuePair.Key];
				// Two null entries match, and a null on one side only does not. Otherwise the
				// other converter's format is compared with this one's through the format's own
				// Equals; for example, two default converters match because both normal fixed
				// formats hold the same pattern.
				if ((addr == null && keyValuePair.Value != null) ||
					(addr != null && !addr.Equals(keyValuePair.Value)))
				{
					return false;
				}
			}

			foreach (KeyValuePair<MessageType, IIso15765AddressFormat> keyValuePair in this.periodicAddressFormats)
			{
				if (!other.periodicAddressFormats.ContainsKey(keyValuePair.Key))
				{
					return false;
				}

				IIso15765AddressFormat addr = other.periodicAddressFormats[keyValuePair.Key];
				if ((addr == null && keyValuePair.Value != null) ||
					(addr != null && !addr.Equals(keyValuePair.Value)))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns a hash code for this <see cref="Iso15765AddressConverter" />.
		/// </summary>
		/// <returns>A hash code for this instance.</returns>
		public override int GetHashCode()
		{
			return this.addressFormats.Count ^ (this.periodicAddressFormats.Count << 16);
		}
    }
}
