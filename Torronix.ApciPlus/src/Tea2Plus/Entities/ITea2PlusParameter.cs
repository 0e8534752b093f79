/*
 * Full Tea2Plus parameter contract. It covers the value record and settable primitive value,
 * definition presence, change tracking, captions, policy, presentation and audience flags, access
 * mode, diagnostic object groups and source nodes. It also supports XML import and export of the
 * definition, the value and global objects.
 */
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Commands.DefineDynamicDataIdentifierRequest;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
	public interface ITea2PlusParameter : Architecture.Entities.IParameter
	{
        IValueRecord Value { get; }
        PrimitiveValue PrimitiveValue { get; set; }
	    bool HasDefinition { get; }
	    /// <summary>
	    /// Changed has no setter; this interface alters it only through ResetChanged and
	    /// SetChanged.
	    /// </summary>
	    bool Changed { get; }
	    string Caption { get; }
	    string Description { get; }
	    PolicyFlags PolicyFlags { get; }
	    bool IsControllable { get; }
		bool IsResetToDefaultSupported { get; }
		bool IsComplex { get; }
		bool GUIVisible { get; set; }
		string DisplayCondition { get; }
		AudienceFlags Audiences { get; }
		bool AreTextsTranslated { get; }
		PresentationFlags PresentationFlags { get; }
		Architecture.Entities.AccessModeType AccessMode { get; }
		DiagnosticObjectGroupCollection DiagnosticObjectGroups { get; }
		IIndexable<ITea2PlusNodeId> SourceNodes { get; }
		ITea2PlusParameterId Id { get; }

		bool Equals(object obj);
		int GetHashCode();
		void ResetChanged();
		void SetChanged();
		/// <summary>
		/// Takes the caller's preferred write access type and returns the raw bytes to write.
		/// </summary>
		byte[] GetRawWriteData(ParameterAccessType preferredWriteAccess);
		string ExportGlobalObjectsToXml();
		string ExportDefinitionToXml();
		string ExportValueToXml();
		string ExportValueToXml(bool useDefaultCaptions);
		void ImportValueFromXml(string parameterValue);
		string ToString();
	}
}
