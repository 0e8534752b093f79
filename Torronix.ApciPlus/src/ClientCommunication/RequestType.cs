/*
 * Enumerates the kinds of request a client can issue for parameter data, captions, units, security
 * levels and keys, trouble-code support, database switching and assemblies. A Tea2-prefixed block
 * covers the Tea2 architecture.
 */
namespace Torronix.ApciPlus.ClientCommunication
{
    internal enum RequestType
    {
        /// <summary>
        /// No member has an explicit value, so each number is the member's position:
        /// GetParameterBindings is 0 and GetAssembly, the sixty-ninth, is 68. Inserting or
        /// reordering members shifts every later number, which matters wherever the integer form is
        /// stored or exchanged.
        /// </summary>
        GetParameterBindings,
        GetParameterCodes,
        GetCaptionsFromNodeNames,
        GetCaptionsFromFilter,
        GetParameterMetadata,
        GetVehicleParameterMetadata,
        GetRelations,
        GetParameterPresentations,
        FillWithTranslatedCaptions,
        GetSecurityLevels,
        CalculateKey,
        GetHardwareInformation,
        GetParameterCodesFromGroups,
        GetMeasurementSystems,
        GetAlternativeUnitsByMeasurementSystem,
        GetDidInfo,
        GetDefinitionsForNode,
        GetDefinitions,
        GetBindings,
        GetUnitsFromPhysicalDimension,
        GetUnitsFromPhysicalDimensionWithString,
        GetUnit,
        GetPhysicalDimension,
        GetAllUnits,
        GetFailureComponentDictionary,
        /// <summary>
        /// Members from here to Tea2GetAlternativeUnitsByMeasurementSystem carry the Tea2 prefix
        /// and pair with many general requests above, as Tea2GetSupportedLanguages pairs with
        /// GetSupportedLanguages.
        /// </summary>
        Tea2GetMidCaptions,
        Tea2GetFmiCaptions,
        Tea2GetParameterCodes,
        Tea2GetParameterCodesWithFilter,
        Tea2GetCaptionsAndDescriptions,
        Tea2GetEnumCaptions,
        Tea2GetEnumValueCaptions,
        Tea2GetEnumValueCaption,
        Tea2GetEnumValues,
        Tea2GetTestInfo,
        Tea2GetPpidCaptions,
        Tea2GetPidCaptions,
        Tea2GetParameterProperties,
        Tea2GetParameterPropertiesData,
        Tea2GetParameterPropertiesDataFromFilter,
        Tea2GetParameterGroups,
        Tea2GetUnit,
        Tea2GetDisplayCondition,
        Tea2GetDisplayConditions,
        Tea2GetDisplayConditionsWithTupleList,
        Tea2GetMinAndMaxParameterCodesForParameterCode,
        Tea2GetPartCaptions,
        Tea2GetPartCaption,
        Tea2GetSidCaption,
        Tea2GetSidCaptionsForMid,
        Tea2GetPsidCaptionsForMid,
        Tea2GetPsidFmiCaptions,
        Tea2GetSupportedLanguages,
        Tea2ConvertToUnit,
        Tea2GetUnitsForPhysicalDimension,
        Tea2GetAllUnits,
        Tea2GetAlternativeUnitsByMeasurementSystem,
        GetDtcFailureTypeCaptions,
        GetDtcStatusCaptions,
        GetComponents,
        GetComponentsXml,
        GetSupportedLanguages,
        IsDtcSupportedByMsw,
        AreDtcsSupportedByMsw,
        Tea2EncryptedLogin,
        SignFlashLogin,
        SwitchToTestDatabase,
        SwitchToReleaseDatabase,
        GetAssembly,

        /// <summary>
        /// Other names of the Tea2 requests above, as the Tea2 online data source names them;
        /// they have the same values, so the numbers on the wire do not change.
        /// </summary>
        GetMidCaptionRequest = Tea2GetMidCaptions,
        GetFmiCaptionRequest = Tea2GetFmiCaptions,
        GetParameterCodesWithMidMswLevelGroupRequest = Tea2GetParameterCodes,
        GetParameterCodesWithFilterRequest = Tea2GetParameterCodesWithFilter,
        GetParameterPresentationRequest = Tea2GetCaptionsAndDescriptions,
        GetEnumCaptionRequest = Tea2GetEnumCaptions,
        GetEnumValueCaptionsRequest = Tea2GetEnumValueCaptions,
        GetEnumValueCaptionRequest = Tea2GetEnumValueCaption,
        GetEnumValuesRequest = Tea2GetEnumValues,
        GetTestInfoRequest = Tea2GetTestInfo,
        GetPpidCaptionRequest = Tea2GetPpidCaptions,
        GetPidCaptionRequest = Tea2GetPidCaptions,
        ParameterParameterPropertiesRequest = Tea2GetParameterProperties,
        GetParametersWithMidMswLevelGroupFilterRequest = Tea2GetParameterPropertiesData,
        GetParametersWithFilterRequest = Tea2GetParameterPropertiesDataFromFilter,
        GetParameterGroupsRequest = Tea2GetParameterGroups,
        GetUnitRequest = Tea2GetUnit,
        GetDisplayConditionRequest = Tea2GetDisplayCondition,
        GetDisplayConditionsRequest = Tea2GetDisplayConditions,
        GetDisplayConditionsRequest2 = Tea2GetDisplayConditionsWithTupleList,
        GetMinAndMaxParameterCodesRequest = Tea2GetMinAndMaxParameterCodesForParameterCode,
        GetPartCaptionsRequest = Tea2GetPartCaptions,
        GetPartCaptionRequest = Tea2GetPartCaption,
        GetSidCaptionRequest = Tea2GetSidCaption,
        GetSidCaptionsForMidRequest = Tea2GetSidCaptionsForMid,
        GetPsidCaptionsForMidRequest = Tea2GetPsidCaptionsForMid,
        GetPsidFmiCaptionsRequest = Tea2GetPsidFmiCaptions,
        GetSupportedLanguagesRequest = Tea2GetSupportedLanguages,
        ConvertToUnitRequest = Tea2ConvertToUnit,
        GetUnitsForPhysicalDimensionRequest = Tea2GetUnitsForPhysicalDimension,
        GetAllUnitsRequest = Tea2GetAllUnits,
        CalculateEncryptedLogin = Tea2EncryptedLogin,
    }
}
