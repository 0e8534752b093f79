namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    /// <summary>
    /// PGNs of the SAE J1939-73 diagnostic messages a fault request asks for.
    /// </summary>
    public enum J1939MessageIdentifier
    {
        /// <summary>
        /// Regulated DTC counts (DM29): one count per DTC list, read at the offsets of
        /// <see cref="J1939RegulatedDtcCounts"/>.
        /// </summary>
        DiagnosticReadiness = J1939Definitions.PgnDm29,

        /// <summary>
        /// Active DTCs and lamp status (DM1).
        /// </summary>
        DiagnosticMsgActive = J1939Definitions.PgnDm1,

        /// <summary>
        /// DM1 as the fault request asks for it.
        /// </summary>
        DiagnosticMsgActiveTEMP = J1939Definitions.PgnDm1,

        /// <summary>
        /// Previously active DTCs (DM2).
        /// </summary>
        DiagnosticMsgPrevActive = J1939Definitions.PgnDm2,

        /// <summary>
        /// All pending DTCs (DM27).
        /// </summary>
        DiagnosticMsgPending = J1939Definitions.PgnDm27,

        /// <summary>
        /// Emission-related pending DTCs (DM6).
        /// </summary>
        DiagnosticMsgEmissionPending = J1939Definitions.PgnDm6,

        /// <summary>
        /// Emission-related active DTCs, MIL on (DM12).
        /// </summary>
        DiagnosticMsgEmissionActive = J1939Definitions.PgnDm12,

        /// <summary>
        /// Emission-related previously active DTCs, previously MIL on (DM23).
        /// </summary>
        DiagnosticMsgEmissionPrevActive = J1939Definitions.PgnDm23,

        /// <summary>
        /// Emission-related permanent DTCs (DM28).
        /// </summary>
        DiagnosticMsgEmissionPermanent = J1939Definitions.PgnDm28
    }
}
