using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.ApciWrapper.ApciDb;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2.DataSource
{
	/// <summary>Defines properties to search for in the IParameterDataSource.GetParameterPropertiesData() function.</summary>
	[Flags]
	public enum SearchProperties
	{
		/// <summary>
		/// Codes is 0, so it cannot be tested with a flag check; it always applies.
		/// </summary>
		Codes = 0,
		Captions = 1,
		Definitions = 2,
		/// <summary>
		/// The mapping of each parameter to its memory area, PID or PPID.
		/// </summary>
		Mapping = 4,
		/// <summary>
		/// Descriptions is 8; All sets every low bit.
		/// </summary>
		Descriptions = 8,
		/// <summary>
		/// Other names: Definition for Definitions, Text for captions and descriptions together.
		/// </summary>
		Definition = Definitions,
		Text = Captions | Descriptions,
		All = 0xFF
	}

	public interface IParameterDataSource : IDataSource, IDisposable
	{
		/// <summary>
		/// One overload takes Mid, MSW, level and group values; the other takes a filter
		/// expression.
		/// </summary>
		List<string> GetParameterCodes(byte mid, string msw, byte level, int groupCode);
		List<string> GetParameterCodes(IFilterExpression<IParameterFilter> filter);

		/// <summary>Gets captions and descriptions, returned values are in format value pair where Key is parameter code [string]</summary>
		List<ITea2ParameterPresentation> GetCaptionsAndDescriptions(List<string> parameterCodes);

		/// <summary>Gets enum captions, returned values are in format value pair where Key is enum code [int]</summary>
		Dictionary<int, string> GetEnumCaptions(params int[] enums);

		/// <summary>Gets enum captions, returned values are in format value pair where Key is enum code [int]</summary>
		Dictionary<int, string> GetEnumValueCaptions(List<byte> enumValueCodess, int enumCode);

		/// <summary>Gets the caption of an enum value</summary>
		string GetEnumValueCaption(byte enumValueCode, int enumCode);

		/// <summary>Gets enum values, returned values are in format value pair where Key is enum value code [byte]</summary>
		Dictionary<byte, double> GetEnumValues(int enumCode);

		/// <summary>
		/// Gets a specific parameter property which is described by parameterCode, mid and partNumber.
		/// </summary>
		/// <param name="partNumber">MSW must not be equal to null!!!</param>
		/// <param name="ds1PartNumber">can be null</param>
		ParameterStruct GetParameterProperties(
			string parameterCode,
			byte mid,
			string partNumber,
			string ds1PartNumber);

		/// <summary>
		/// mswPartNumber must not be null, as stated for GetParameterProperties; ds1PartNumber may
		/// be null.
		/// </summary>
		IParameterPropertiesData GetParameterPropertiesData(
			SearchProperties searchProperties,
			byte mid,
			string mswPartNumber,
			string ds1PartNumber,
			byte level,
			int group,
			int inclusiveFilterIds,
			int exclusiveFilterIds,
			int productId);

		/// <summary>
		/// Same search driven by a filter instead of separate arguments.
		/// </summary>
		IParameterPropertiesData GetParameterPropertiesData(
			SearchProperties properties,
			IParameterFilter filter);

		/// <summary>
		/// Group captions are keyed by group code for one Mid, MSW and DS1 combination.
		/// </summary>
		Dictionary<int, string> GetParameterGroups(MidMswDst1Tuple midMswDst1Tuple);

		IUnit GetUnit(byte unitIdentifier, byte quantityId);

		/// <summary>
		/// Returns the display condition for one parameter code.
		/// </summary>
		string GetDisplayCondition(byte mid, string msw, string parameterCode);

		Dictionary<string, string> GetDisplayConditions(byte mid, string msw, List<string> parameterCodes);

        /// <summary>
        /// Tuple overload lets conditions be fetched for many Mid and MSW pairs at once.
        /// </summary>
        Dictionary<string, string> GetDisplayConditions(List<MidMswDst1Tuple> midMswTuples, List<string> parameterCodes);

        /// <summary>
        /// Finds the parameter codes that give the minimum and maximum for paramCode.
        /// </summary>
        void GetMinAndMaxParameterCodesForParameterCode(
            string paramCode,
            byte mid,
            string partNumber,
            out string minParam,
            out string maxParam);
	}
}
