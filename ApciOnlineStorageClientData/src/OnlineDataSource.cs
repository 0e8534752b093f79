/*
 * Every lookup here packs its arguments into a payload and passes it, with a RequestType, to the
 * inherited RequestDataOnline, which returns the server's answer typed as the generic argument. A
 * payload is either a single value or a List<object> whose items keep a fixed position. All the
 * sub-source properties return this same object, so one instance serves every interface it
 * implements. Language is the only mutable state. It is read at each call and appended to
 * text-returning requests, so a change affects the next request. GetSecurityData passes this
 * instance, with an MSW and a level, to each OnlineSecurityData it creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Torronix.ApciPlus.ApciOnlineStorage;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.ClientCommunication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace ApciOnlineStorageClientData
{
    /// <summary>
    /// Data source that answers every Tea2Plus lookup (parameter metadata, bindings, presentations,
    /// texts, units, tests, failure components, security levels) through the online storage
    /// server. Keys and flash login signatures are computed by the server too: only the part
    /// number, access level and seed are sent.
    /// </summary>
    public class OnlineDataSource : OnlineDataSourceBase, IParameterDataSource, IParameterMetadataSource, IParameterBindingSource,
                                    IParameterPresentationSource, IParameterDidInfoSource, IMinMaxParameterSource, IParameterCodesSource,
                                    ITextDataSource, ISecuritySource, IHardwareInformationSource, INodeNameCaptionSource, IUnitDataSource,
                                    IOnVehicleTestDataSource, IDtcDataSource, IFailureComponentDataSource, ILanguageData,
                                    ISignFlashLoginCalculator, IKeyCalculator
    {
        /// <summary>
        /// Sent as the database version in every request's metadata.
        /// </summary>
        private const string DatabaseVersion = "000.009.001.0";

        /// <summary>
        /// The base class receives the adapter that carries the requests, the fixed name and the
        /// DatabaseVersion string; every request below goes through it.
        /// </summary>
        public OnlineDataSource( IClientAdapter clientAdapter ) : base( clientAdapter, "Tea2Plus", DatabaseVersion )
        {
        }

        /// <summary>
        /// Releases nothing: the client adapter passed in is not disposed here, so whoever created
        /// it stays responsible for it.
        /// </summary>
        public void Dispose()
        {
        }

        public string GetDescription()
        {
            return "TEA2+ OnlineDataSource";
        }

        #region IParameterDataSource

        /// <summary>
        /// Each sub-source property returns this instance, so calls reached through them share the
        /// same Language and client adapter as direct calls.
        /// </summary>
        public IParameterMetadataSource MetadataSource => this;

        public IParameterBindingSource BindingSource => this;

        public IParameterPresentationSource PresentationSource => this;

        public IParameterDidInfoSource DidInfoSource => this;

        public IMinMaxParameterSource MinMaxParameterSource => this;

        public IList<IParameterMetadata> GetParameterMetadata( IFilterExpression<IParameterFilter> filter )
        {
            // Sends the filter alone, with no language, vehicle or flags; the overload below
            // carries those under its own request type.
            return RequestDataOnline<List<IParameterMetadata>>( filter, RequestType.GetParameterMetadata );
        }

        public IList<IParameterMetadata> GetParameterMetadata( IFilterExpression<IParameterFilter> filter, bool includeDiagnosticObjectGroups,
                                                               bool includeTranslatedTexts, IVehicle vehicle )
        {
            // Positions matter: filter, the two flags, the vehicle's MSW list, then Language. A
            // null vehicle becomes an empty MSW list through GetMsws, not a null item.
            List<object> data = new List<object>
            {
                filter,
                includeDiagnosticObjectGroups,
                includeTranslatedTexts,
                GetMsws( vehicle ),
                Language
            };

            return RequestDataOnline<List<IParameterMetadata>>( data, RequestType.GetVehicleParameterMetadata );
        }

        public IList<IParameterBinding> GetParameterBindings( IFilterExpression<IParameterFilter> filter, INode node, ParameterAccessType preferredReadAccess )
        {
            // The node's MSW is wrapped in a one-item list so this payload has the same shape as
            // the vehicle overload, which uses the same request type. node must not be null,
            // because its part number is read directly.
            List<object> data = new List<object>
            {
                filter,
                new List<string> { node.MswPartnumber },
                preferredReadAccess
            };

            return RequestDataOnline<List<IParameterBinding>>( data, RequestType.GetParameterBindings );
        }

        public IList<IParameterBinding> GetParameterBindings( IFilterExpression<IParameterFilter> filter, IVehicle vehicle, ParameterAccessType preferredReadAccess )
        {
            // A null vehicle still keeps the three-item shape, because GetMsws returns an empty
            // list for it.
            List<object> data = new List<object>
            {
                filter,
                GetMsws( vehicle ),
                preferredReadAccess
            };

            return RequestDataOnline<List<IParameterBinding>>( data, RequestType.GetParameterBindings );
        }

        public IList<IParameterPresentation> GetParameterPresentations( IFilterExpression<IParameterFilter> filter )
        {
            // Only the filter and Language go out, so presentations come back for the language
            // that is current at call time.
            List<object> data = new List<object>
            {
                filter,
                Language
            };

            return RequestDataOnline<List<IParameterPresentation>>( data, RequestType.GetParameterPresentations );
        }

        public IList<IParameterDidInfo> GetDidInfo( IParameterFilter filter )
        {
            // Takes a single IParameterFilter, not a filter expression, and sends it as the whole
            // payload.
            return RequestDataOnline<List<IParameterDidInfo>>( filter, RequestType.GetDidInfo );
        }

        public IRelationsResult GetRelations( IFilterExpression<IParameterFilter> filter, IVehicle vehicle )
        {
            // Uses the same filter-plus-MSW-list shape as the binding requests, without the access
            // type.
            List<object> data = new List<object>
            {
                filter,
                GetMsws( vehicle )
            };

            return RequestDataOnline<IRelationsResult>( data, RequestType.GetRelations );
        }

        public ReadOnlyCollection<string> GetParameterCodes( IFilterExpression<IParameterFilter> filter )
        {
            // The server answers with a plain list; AsReadOnly wraps that list as a view rather
            // than copying it.
            return RequestDataOnline<List<string>>( filter, RequestType.GetParameterCodes ).AsReadOnly();
        }

        /// <summary>
        /// The MSW part numbers of the vehicle's nodes, in node order; the server answers for
        /// those software versions.
        /// </summary>
        private static List<string> GetMsws( IVehicle vehicle )
        {
            // Example: a vehicle whose nodes have the part numbers A and B gives [A, B], and null
            // gives []. No node is filtered out, so a node with a null part number leaves a null
            // entry.
            return vehicle == null ? new List<string>() : vehicle.Nodes.Select( n => n.MswPartnumber ).ToList();
        }

        #endregion IParameterDataSource

        #region ITextDataSource

        /// <summary>
        /// Sends the caption references and the language; the answer maps each reference to its
        /// translated text.
        /// </summary>
        public Dictionary<uint, string> FillWithTranslatedCaptions( IEnumerable<ITextPropertyValue> ids )
        {
            // Distinct sends a caption reference only once, even when several text values share
            // it.
            List<object> data = new List<object>
            {
                ids.Select( t => t.CaptionRef ).Distinct().ToList(),
                Language
            };

            return RequestDataOnline<Dictionary<uint, string>>( data, RequestType.FillWithTranslatedCaptions );
        }

        #endregion ITextDataSource

        #region Security

        /// <summary>
        /// The server tells which access levels each MSW has; each level gets security data whose
        /// key is asked for from the server when the ECU sends its seed.
        /// </summary>
        public IDictionary<string, LevelSecurityData> GetSecurityData( IEnumerable<string> msws )
        {
            // msws is turned into a list before sending. The answer maps each MSW to the level
            // bytes it supports.
            Dictionary<string, List<byte>> levels = RequestDataOnline<Dictionary<string, List<byte>>>( msws.ToList(), RequestType.GetSecurityLevels );

            // Each level byte becomes an OnlineSecurityData that holds this instance, the MSW and
            // the level. Example: an answer of X → [1, 3] yields one entry for X with two security
            // data objects, for levels 1 and 3. MSWs missing from the answer get no entry.
            return levels.ToDictionary(
                kvp => kvp.Key,
                kvp => new LevelSecurityData( kvp.Value.Select( level => (ISecurityData)new OnlineSecurityData( this, kvp.Key, level ) ) ) );
        }

        public byte[] CalculateKey( string msw, byte level, byte[] seed )
        {
            // The payload order is MSW, level, seed; the bytes the server returns are handed back
            // as the key as they come.
            List<object> data = new List<object>
            {
                msw,
                level,
                seed
            };

            return RequestDataOnline<byte[]>( data, RequestType.CalculateKey );
        }

        public byte[] SignFlashLogin( string partNumber, byte[] seed )
        {
            // Works like CalculateKey but without a level: the part number and seed go out, and
            // the signature bytes come back.
            List<object> data = new List<object>
            {
                partNumber,
                seed
            };

            return RequestDataOnline<byte[]>( data, RequestType.SignFlashLogin );
        }

        #endregion Security

        #region IHardwareInformationSource

        public IHardwareInformation GetHardwareInformation( string hardwarePartnumber )
        {
            return RequestDataOnline<IHardwareInformation>( hardwarePartnumber, RequestType.GetHardwareInformation );
        }

        public IAssembly GetAssembly( string hardwarePartnumber )
        {
            // Takes the same hardware part number as GetHardwareInformation but uses its own
            // request type.
            return RequestDataOnline<IAssembly>( hardwarePartnumber, RequestType.GetAssembly );
        }

        #endregion IHardwareInformationSource

        #region INodeNameCaptionSource

        public Dictionary<INodeName, INodeNameCaptions> GetCaptions( IEnumerable<INodeName> nodeNames )
        {
            // The input is turned into a list once because it is walked twice: once to build the
            // request and once to map the answer back.
            List<INodeName> names = nodeNames.ToList();
            List<object> data = new List<object>
            {
                names.Select( n => n.ToString() ).ToList(),
                Language
            };

            // The answer comes by node name text, in the order asked for.
            Dictionary<string, INodeNameCaptions> captions = RequestDataOnline<Dictionary<string, INodeNameCaptions>>( data, RequestType.GetCaptionsFromNodeNames );
            // Names whose text is missing from the answer are dropped rather than mapped to null.
            // ToDictionary throws if the input holds two names that compare equal.
            return names.Where( n => captions.ContainsKey( n.ToString() ) ).ToDictionary( n => n, n => captions[n.ToString()] );
        }

        public INodeNameCaptions GetCaptions( INodeName nodeName )
        {
            // Returns null when the server has no captions for the name, since the dictionary is
            // then empty.
            return GetCaptions( new[] { nodeName } ).Values.FirstOrDefault();
        }

        #endregion INodeNameCaptionSource

        #region IUnitDataSource

        public List<IUnit> GetUnitsFromPhysicalDimension( IPhysicalDimension pd )
        {
            // Sends only the dimension's Id; the string overload below sends a global id under a
            // different request type.
            return RequestDataOnline<List<IUnit>>( pd.Id, RequestType.GetUnitsFromPhysicalDimension );
        }

        public List<IUnit> GetUnitsFromPhysicalDimension( string globalId )
        {
            return RequestDataOnline<List<IUnit>>( globalId, RequestType.GetUnitsFromPhysicalDimensionWithString );
        }

        public IUnit GetUnit( string globalId )
        {
            return RequestDataOnline<IUnit>( globalId, RequestType.GetUnit );
        }

        public IPhysicalDimension GetPhysicalDimension( string glogbalId )
        {
            return RequestDataOnline<IPhysicalDimension>( glogbalId, RequestType.GetPhysicalDimension );
        }

        public List<IUnit> GetAlternativeUnitsByMeasurementSystem( string globalId, string measurmentSystemGlobalId )
        {
            // The order is the unit's global id, then the measurement system's global id.
            List<object> data = new List<object>
            {
                globalId,
                measurmentSystemGlobalId
            };

            return RequestDataOnline<List<IUnit>>( data, RequestType.GetAlternativeUnitsByMeasurementSystem );
        }

        public List<IMeasurementSystem> GetMeasurementSystems()
        {
            // The payload is null, so the request type alone tells the server what to return.
            return RequestDataOnline<List<IMeasurementSystem>>( null, RequestType.GetMeasurementSystems );
        }

        public List<IUnit> GetAllUnits()
        {
            return RequestDataOnline<List<IUnit>>( null, RequestType.GetAllUnits );
        }

        #endregion IUnitDataSource

        #region IOnVehicleTestDataSource

        public IDictionary<string, ITestCaption> GetCaptions( IFilterExpression<ITestFilter> filter )
        {
            // Delegates with a null node, which the other overload sends as a null MSW.
            return GetCaptions( filter, null );
        }

        public IDictionary<string, ITestCaption> GetCaptions( IFilterExpression<ITestFilter> filter, INode node )
        {
            // node?. lets a null node through as a null second item, which keeps the three-item
            // shape with Language last.
            List<object> data = new List<object>
            {
                filter,
                node?.MswPartnumber,
                Language
            };

            return RequestDataOnline<Dictionary<string, ITestCaption>>( data, RequestType.GetCaptionsFromFilter );
        }

        public IDictionary<string, ITestDefinition> GetDefinitions( IFilterExpression<ITestFilter> filter )
        {
            // Sends the filter alone; the node overload below uses a separate request type.
            return RequestDataOnline<Dictionary<string, ITestDefinition>>( filter, RequestType.GetDefinitions );
        }

        public IDictionary<string, ITestDefinition> GetDefinitions( IFilterExpression<ITestFilter> filter, INode node )
        {
            // Unlike GetCaptions, this overload reads node directly, so node must not be null.
            List<object> data = new List<object>
            {
                filter,
                node.MswPartnumber
            };

            return RequestDataOnline<Dictionary<string, ITestDefinition>>( data, RequestType.GetDefinitionsForNode );
        }

        public IDictionary<string, ITestBinding> GetBindings( IFilterExpression<ITestFilter> filter, INode node )
        {
            List<object> data = new List<object>
            {
                filter,
                node.MswPartnumber
            };

            return RequestDataOnline<Dictionary<string, ITestBinding>>( data, RequestType.GetBindings );
        }

        #endregion IOnVehicleTestDataSource

        #region IDtcDataSource

        public IDictionary<byte, string> GetDtcFailureTypeCaptions( Dtc[] dtc )
        {
            // The DTC array goes out as it is, together with Language. The answer is keyed by
            // failure type byte.
            List<object> data = new List<object>
            {
                dtc,
                Language
            };

            return RequestDataOnline<Dictionary<byte, string>>( data, RequestType.GetDtcFailureTypeCaptions );
        }

        public IDictionary<DtcStatusByte, string> GetDtcStatusCaptions()
        {
            // Language by itself is the whole payload.
            return RequestDataOnline<Dictionary<DtcStatusByte, string>>( Language, RequestType.GetDtcStatusCaptions );
        }

        #endregion IDtcDataSource

        #region IFailureComponentDataSource

        public IDictionary<ushort, IFailureComponentData> GetComponents( string msw, INodeName nodeName, IEnumerable<ushort> failureComponentIdentifiers, bool translatedTexts )
        {
            // Three overloads share the GetComponents request type and differ only in their items
            // and order. This one sends the MSW, the node name text (null for a null name), the
            // identifiers as a list, the flag and Language, and it reads the answer as a
            // dictionary keyed by identifier.
            List<object> data = new List<object>
            {
                msw,
                nodeName?.ToString(),
                failureComponentIdentifiers.ToList(),
                translatedTexts,
                Language
            };

            return RequestDataOnline<Dictionary<ushort, IFailureComponentData>>( data, RequestType.GetComponents );
        }

        public List<IFailureComponentData> GetComponents( string msw, INodeName nodeName, bool translatedTexts )
        {
            // Same as above without the identifier list: four items instead of five, and the
            // answer is read as a list.
            List<object> data = new List<object>
            {
                msw,
                nodeName?.ToString(),
                translatedTexts,
                Language
            };

            return RequestDataOnline<List<IFailureComponentData>>( data, RequestType.GetComponents );
        }

        public List<IFailureComponentData> GetComponents( string msw, ushort nodeFamily, bool translatedTexts )
        {
            // Puts a node family number in the second position where the other overloads put the
            // node name text.
            List<object> data = new List<object>
            {
                msw,
                nodeFamily,
                translatedTexts,
                Language
            };

            return RequestDataOnline<List<IFailureComponentData>>( data, RequestType.GetComponents );
        }

        public string GetComponentsXml( string msw, ushort nodeFamily )
        {
            List<object> data = new List<object>
            {
                msw,
                nodeFamily
            };

            // The XML comes back as a string; it is not parsed here.
            return RequestDataOnline<string>( data, RequestType.GetComponentsXml );
        }

        public bool IsDtcSupportedByMsw( Dtc dtc, string msw )
        {
            // Only the DTC's FailureComponentIdentifier is checked; no other DTC field is sent.
            return IsDtcSupportedByMsw( dtc.FailureComponentIdentifier, msw );
        }

        public bool IsDtcSupportedByMsw( ushort faultCode, string msw )
        {
            List<object> data = new List<object>
            {
                faultCode,
                msw
            };

            return RequestDataOnline<bool>( data, RequestType.IsDtcSupportedByMsw );
        }

        public bool AreDtcsSupportedByMsw( List<Dtc> dtcs, string msw )
        {
            // Maps each DTC to its identifier, keeping list order. An empty list sends an empty
            // list, and the server's answer decides the result.
            return AreDtcsSupportedByMsw( dtcs.Select( d => d.FailureComponentIdentifier ).ToList(), msw );
        }

        public bool AreDtcsSupportedByMsw( List<ushort> faultCodes, string msw )
        {
            List<object> data = new List<object>
            {
                faultCodes,
                msw
            };

            return RequestDataOnline<bool>( data, RequestType.AreDtcsSupportedByMsw );
        }

        public Dictionary<byte, Dtc> GetFailureComponentDictionary( IDoidFilter doidFilter, List<INode> nodes )
        {
            // Sends the filter's Doid and FailureTypeByte, plus the MSW of every node in node
            // order.
            List<object> data = new List<object>
            {
                doidFilter.Doid,
                doidFilter.FailureTypeByte,
                nodes.Select( n => n.MswPartnumber ).ToList()
            };

            return RequestDataOnline<Dictionary<byte, Dtc>>( data, RequestType.GetFailureComponentDictionary );
        }

        #endregion IFailureComponentDataSource

        #region ILanguageData

        /// <summary>
        /// Nothing in this class assigns it, so it stays null until a caller sets it. Every
        /// text-returning request reads it at call time.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Not supported by the online source; callers must set Language instead.
        /// </summary>
        public void SetDefaultLanguage()
        {
            throw new NotSupportedException();
        }

        public IEnumerable<string> GetSupportedLanguages()
        {
            // The payload is null, and the returned list is exposed as an IEnumerable.
            return RequestDataOnline<List<string>>( null, RequestType.GetSupportedLanguages );
        }

        #endregion ILanguageData
    }
}
