/*
 * Serves TEA2 lookups, such as captions for parameters, MIDs, PIDs, SIDs, FMIs and parts,
 * parameter properties, display conditions, units, unit conversion, test info and encrypted login.
 * Each call packs its arguments into a request and sends it through the base class's
 * RequestDataOnline, under the "Tea2" architecture and a fixed database version. Calls with
 * several arguments pass a List<object> whose element order is part of the request sent for that
 * RequestType. Enum captions, enum values and units are cached in dictionaries, each guarded by
 * its own lock, so repeated lookups skip the server. The other lookups call the server every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Torronix.ApciPlus.ApciOnlineStorage;
using Torronix.ApciPlus.ApciWrapper.ApciDb;

using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.ClientCommunication;
using Torronix.ApciPlus.Serialization;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2;

using Torronix.ApciPlus.Tea2.DataSource;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Tea2Plus;

namespace ApciOnlineStorageClientData
{
    public class OnlineTea2DataSource : OnlineDataSourceBase, Torronix.ApciPlus.Tea2.DataSource.IParameterDataSource, IPartnumberCaptionDataSource, IMidCaptionDataSource, IPidDataSource,
                                 IPpidDataSource, ISidDataSource, IPsidDataSource, IFmiCaptionDataSource,
                                 ILanguageData, IUnitConversionDataSource, ITestDataSource, ISignalSourceProvider, 
                                 ITea2EncryptedLoginCalculator
    {
        /// <summary>
        /// Unit cache keyed by CreateHashKey; only GetUnit fills it, and nothing here removes
        /// entries.
        /// </summary>
        private Dictionary<string, IUnit> UnitDictionary;
        /// <summary>
        /// Enum code to caption cache; only GetEnumCaptions fills it.
        /// </summary>
        private Dictionary<int, string> EnumCaptionDictionary;
        /// <summary>
        /// Enum code to a map from value byte to number; only GetEnumValues fills it.
        /// </summary>
        private Dictionary<int, Dictionary<byte, double>> EnumValuesDictionary;

        /// <summary>
        /// Each cache has its own lock, so a slow server call that fills one cache does not block
        /// lookups in the others.
        /// </summary>
        private readonly object syncEnumValuesObject = new object();
        private readonly object syncEnumCaptionsObject = new object();
        private readonly object syncUnitObject = new object();

        /// <summary>
        /// Sent as the database version in the metadata of every request from this source.
        /// </summary>
        private const string DatabaseVersion = "000.009.001.0";

        public OnlineTea2DataSource( IClientAdapter clientAdapter ) : base(clientAdapter, "Tea2", DatabaseVersion)
        {
            UnitDictionary = new Dictionary<string, IUnit>();
            EnumCaptionDictionary = new Dictionary<int, string>();
            EnumValuesDictionary = new Dictionary<int, Dictionary<byte, double>>();
        }

        /// <summary>
        /// Does nothing; the caches and the client adapter are left as they are.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// This and the next two getters return the live cache rather than a copy, so callers
        /// reading or changing it bypass the matching lock.
        /// </summary>
        public Dictionary<string, IUnit> GetUnitDictionary()
        {
            return UnitDictionary;
        }

        public Dictionary<int, string> GetEnumCaptionDictionary()
        {
            return EnumCaptionDictionary;
        }

        public Dictionary<int, Dictionary<byte, double>> GetEnumValuesDictionary()
        {
            return EnumValuesDictionary;
        }

        /// <summary>
        /// Fixed text; no server call is made.
        /// </summary>
        public string GetDescription()
        {
            return "TEA2 OnlineDataSource";
        }

        /// <summary>
        /// Sends the node's MID first and then its DS1 part number.
        /// </summary>
        public TestInfo GetTestInfo( ITea2Node node )
        {
            List<object> data = new List<object>
            {
                node.Mid,
                node.Ds1Partnumber
            };

            return RequestDataOnline<TestInfo>( data, RequestType.Tea2GetTestInfo );
        }

        #region IFmiCaptionDataSource

        /// <summary>
        /// The params array itself is the request object; an empty call still sends a request with
        /// an empty array.
        /// </summary>
        public IFmiCaptionResults GetFmiCaptions( params byte[] fmis )
        {
            return RequestDataOnline<IFmiCaptionResults>( fmis, RequestType.Tea2GetFmiCaptions );
        }

        #endregion IFmiCaptionDataSource

        #region IPpidDataSource

        public IPpidCaptionResults GetPpidCaptions( params short[] ppidNumbers )
        {
            return RequestDataOnline<IPpidCaptionResults>( ppidNumbers, RequestType.Tea2GetPpidCaptions );
        }

        #endregion

        #region IPidDataSource

        public IPidCaptionResults GetPidCaptions(params short[] pidNumbers)
        {
            return RequestDataOnline<IPidCaptionResults>(pidNumbers, RequestType.Tea2GetPidCaptions);
        }

        #endregion

        #region IParameterDataSource

        public IMidCaptionResults GetMidCaptions( IList<IMidProductIdCaptionArgument> mids )
        {
            return RequestDataOnline<IMidCaptionResults>( mids, RequestType.Tea2GetMidCaptions );
        }

        /// <summary>
        /// Sends the arguments in the order mid, msw, level, groupCode.
        /// </summary>
        public List<string> GetParameterCodes( byte mid, string msw, byte level, int groupCode )
        {
            List<object> data = new List<object>
            {
                mid,
                msw,
                level,
                groupCode
            };

            return RequestDataOnline<List<string>>( data, RequestType.Tea2GetParameterCodes );
        }

        /// <summary>
        /// The filter expression is serialized whole as the request object.
        /// </summary>
        public List<string> GetParameterCodes( IFilterExpression<IParameterFilter> filter )
        {
            return RequestDataOnline<List<string>>( filter, RequestType.Tea2GetParameterCodesWithFilter );
        }

        /// <summary>
        /// Returns one presentation entry for each code, as the server builds them.
        /// </summary>
        public List<ITea2ParameterPresentation> GetCaptionsAndDescriptions( List<string> parameterCodes )
        {
            return RequestDataOnline<List<ITea2ParameterPresentation>>( parameterCodes, RequestType.Tea2GetCaptionsAndDescriptions );
        }

        /// <summary>
        /// Looks up each code in the cache first and collects the misses, then fetches all misses
        /// in one request while still holding the lock. Example: with 5 cached, enums {5, 7} takes
        /// 5 from the cache, sends [7], and stores the reply for 7 in both the cache and the
        /// result. Concurrent callers wait for that request to finish.
        /// </summary>
        public Dictionary<int, string> GetEnumCaptions( params int[] enums )
        {
            lock( syncEnumCaptionsObject )
            {
                Dictionary<int, string> result = new Dictionary<int, string>();
                List<int> nonMatched = new List<int>();

                // A duplicate cached code in enums yields a single entry in result.
                foreach( int enumCode in enums )
                {
                    if( EnumCaptionDictionary.ContainsKey( enumCode ) )
                    {
                        result[enumCode] = EnumCaptionDictionary[enumCode];
                    }
                    else
                    {
                        nonMatched.Add( enumCode );
                    }
                }

                // When every code was cached, no request is made and the result comes only from
                // the cache.
                if( nonMatched.Count != 0 )
                {
                    Dictionary<int, string> onlineResult = RequestDataOnline<Dictionary<int, string>>( nonMatched.ToArray(), RequestType.Tea2GetEnumCaptions );

                    // Everything the server returns is added to both the cache and the result, so
                    // the next call finds these codes in the cache.
                    foreach( KeyValuePair<int, string> pair in onlineResult )
                    {
                        EnumCaptionDictionary.Add( pair.Key, pair.Value );
                        result.Add( pair.Key, pair.Value );
                    }

                }
                return result;
            }
        }

        /// <summary>
        /// Sends the list of value codes first and then the enum code; nothing here is cached.
        /// </summary>
        public Dictionary<int, string> GetEnumValueCaptions( List<byte> enumValueCodess, int enumCode )
        {
            List<object> data = new List<object>
            {
                enumValueCodess,
                enumCode
            };

            return RequestDataOnline<Dictionary<int, string>>( data, RequestType.Tea2GetEnumValueCaptions );
        }

        /// <summary>
        /// The single-value form of the call above, sent as value code then enum code.
        /// </summary>
        public string GetEnumValueCaption( byte enumValueCode, int enumCode )
        {
            List<object> data = new List<object>
            {
                enumValueCode,
                enumCode
            };

            return RequestDataOnline<string>( data, RequestType.Tea2GetEnumValueCaption );
        }

        /// <summary>
        /// The returned dictionary is the cached instance itself, so every caller of the same enum
        /// code shares one object. The lock is held across the server call, so a second caller for
        /// any code waits and then hits the cache.
        /// </summary>
        public Dictionary<byte, double> GetEnumValues( int enumCode )
        {
            lock( syncEnumValuesObject )
            {
                // Make sure to fetch the value from anywhere else before updating the list
                if( EnumValuesDictionary.ContainsKey( enumCode ) )
                {
                    return EnumValuesDictionary[enumCode];
                }

                // The enum code alone is the request object.
                Dictionary<byte, double> values = RequestDataOnline<Dictionary<byte, double>>( enumCode, RequestType.Tea2GetEnumValues );
                EnumValuesDictionary.Add( enumCode, values );

                return values;
            }
        }

        /// <summary>
        /// Sends the arguments in the order parameterCode, mid, partNumber, ds1PartNumber.
        /// </summary>
        public ParameterStruct GetParameterProperties( string parameterCode, byte mid, string partNumber, string ds1PartNumber )
        {
            List<object> data = new List<object>
            {
                parameterCode,
                mid,
                partNumber,
                ds1PartNumber
            };

            return RequestDataOnline<ParameterStruct>( data, RequestType.Tea2GetParameterProperties );
        }

        /// <summary>
        /// The nine arguments are sent in the order they are declared.
        /// </summary>
        public IParameterPropertiesData GetParameterPropertiesData( SearchProperties searchProperties, byte mid, string mswPartNumber,
                                                                            string ds1PartNumber, byte level, int group, int inclusiveFilterIds,
                                                                            int exclusiveFilterIds, int productId )
        {
            List<object> data = new List<object>
            {
                searchProperties,
                mid,
                mswPartNumber,
                ds1PartNumber,
                level,
                group,
                inclusiveFilterIds,
                exclusiveFilterIds,
                productId
            };

            return RequestDataOnline<IParameterPropertiesData>( data, RequestType.Tea2GetParameterPropertiesData );
        }

        /// <summary>
        /// Sends the search properties first and then the filter.
        /// </summary>
        public IParameterPropertiesData GetParameterPropertiesData( SearchProperties properties, IParameterFilter filter )
        {
            List<object> data = new List<object>
            {
                properties,
                filter
            };

            return RequestDataOnline<IParameterPropertiesData>( data, RequestType.Tea2GetParameterPropertiesDataFromFilter );
        }

        /// <summary>
        /// The tuple itself is the request object.
        /// </summary>
        public Dictionary<int, string> GetParameterGroups( MidMswDst1Tuple midMswDst1Tuple )
        {
            return RequestDataOnline<Dictionary<int, string>>( midMswDst1Tuple, RequestType.Tea2GetParameterGroups );
        }

        #endregion

        #region IUnitDataSource

        /// <summary>
        /// The key depends only on the arguments, so it is built before taking the lock.
        /// </summary>
        public IUnit GetUnit( byte unitIdentifier, byte quantityId )
        {
            string hashKey = CreateHashKey( unitIdentifier, quantityId );

            lock( syncUnitObject )
            {
                if( UnitDictionary.TryGetValue( hashKey, out IUnit unit ) )
                {
                    return unit;
                }

                List<object> data = new List<object>
                {
                    unitIdentifier, quantityId
                };

                // On a miss, the unit identifier is sent first and then the quantity id; the reply
                // is stored under the key before it is returned.
                IUnit res = RequestDataOnline<IUnit>( data, RequestType.Tea2GetUnit );

                UnitDictionary.Add( hashKey, res );
                return res;
            }
        }

        /// <summary>
        /// Adds 255 to each byte in int arithmetic and joins the decimal texts. Each part falls in
        /// 255..510, so it always has three digits and the joined key is unambiguous. Example: unit
        /// 1 and quantity 2 give "256" + "257" = "256257".
        /// </summary>
        private string CreateHashKey( byte unitIdentifier, byte quantityId )
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder
                .Append( unitIdentifier + 255 )
                .Append( quantityId + 255 );

            return stringBuilder.ToString();
        }

        #endregion
        #region IParameterDisplayConditionDataSource

        /// <summary>
        /// Sends mid, msw and parameterCode in that order.
        /// </summary>
        public string GetDisplayCondition( byte mid, string msw, string parameterCode )
        {
            List<object> data = new List<object>
            {
                mid,
                msw,
                parameterCode
            };

            return RequestDataOnline<string>( data, RequestType.Tea2GetDisplayCondition );
        }

        /// <summary>
        /// Sends mid, msw and the code list in that order; the reply maps each code to its
        /// condition.
        /// </summary>
        public Dictionary<string, string> GetDisplayConditions( byte mid, string msw, List<string> parameterCodes )
        {
            List<object> data = new List<object>
            {
                mid,
                msw,
                parameterCodes
            };

            return RequestDataOnline<Dictionary<string, string>>( data, RequestType.Tea2GetDisplayConditions );
        }

        /// <summary>
        /// Sends the tuple list first and then the code list.
        /// </summary>
        public Dictionary<string, string> GetDisplayConditions( List<MidMswDst1Tuple> midMswTuples, List<string> parameterCodes )
        {
            List<object> data = new List<object>
            {
                midMswTuples,
                parameterCodes
            };

            return RequestDataOnline<Dictionary<string, string>>( data, RequestType.Tea2GetDisplayConditionsWithTupleList );
        }

        #endregion

        /// <summary>
        /// The reply list must hold the minimum code at index 0 and the maximum at index 1; a
        /// shorter list throws ArgumentOutOfRangeException.
        /// </summary>
        public void GetMinAndMaxParameterCodesForParameterCode( string paramCode, byte mid, string partNumber, out string minParam, out string maxParam )
        {
            List<object> data = new List<object>
            {
                paramCode,
                mid,
                partNumber
            };

            List<string> result = RequestDataOnline<List<string>>( data, RequestType.Tea2GetMinAndMaxParameterCodesForParameterCode );

            minParam = result[0];
            maxParam = result[1];
        }

        #region IPartnumberCaptionDataSource

        /// <summary>
        /// The part number list is the request object.
        /// </summary>
        public IPartCaptionResults GetPartCaptions( IList<string> partNumbers )
        {
            return RequestDataOnline<IPartCaptionResults>( partNumbers, RequestType.Tea2GetPartCaptions );
        }

        /// <summary>
        /// The single part number is the request object.
        /// </summary>
        public string GetPartCaption( string partNumber )
        {
            return RequestDataOnline<string>( partNumber, RequestType.Tea2GetPartCaption );
        }

        #endregion

        #region ISidDataSource

        /// <summary>
        /// Sends mid first and then sid.
        /// </summary>
        public string GetSidCaption( byte mid, short sid )
        {
            List<object> data = new List<object>();
            data.Add( mid );
            data.Add( sid );

            return RequestDataOnline<string>( data, RequestType.Tea2GetSidCaption );
        }

        /// <summary>
        /// The whole sid array becomes the second element of the request list, not separate
        /// elements.
        /// </summary>
        public ISidCaptionResults GetSidCaptionsForMid( byte mid, params short[] sidNumbers )
        {
            List<object> data = new List<object>();
            data.Add( mid );
            data.Add( sidNumbers );

            return RequestDataOnline<ISidCaptionResults>( data, RequestType.Tea2GetSidCaptionsForMid );
        }

        #endregion

        #region IPsidDataSource

        /// <summary>
        /// Sends Mid first and then the psid array as one element.
        /// </summary>
        public IPsidCaptionResults GetPsidCaptionsForMid( byte Mid, params short[] psidNumbers )
        {
            List<object> data = new List<object>();
            data.Add( Mid );
            data.Add( psidNumbers );

            return RequestDataOnline<IPsidCaptionResults>( data, RequestType.Tea2GetPsidCaptionsForMid );
        }

        /// <summary>
        /// Sends Mid first and then the tuple array as one element.
        /// </summary>
        public IPsidFmiCaptionsResult GetPsidFmiCaptions( byte Mid, params PsidFmiTuple[] psidFmi )
        {
            List<object> data = new List<object>();
            data.Add( Mid );
            data.Add( psidFmi );

            return RequestDataOnline<IPsidFmiCaptionsResult>( data, RequestType.Tea2GetPsidFmiCaptions );
        }

        #endregion

        #region ILanguageData

        /// <summary>
        /// Stored only; none of the requests built here include it.
        /// </summary>
        public string Language { get; set; }

        public void SetDefaultLanguage()
        {
            throw new NotSupportedException();
        }

        public IEnumerable<string> GetSupportedLanguages()
        {
            // Calls without arguments send null as the request object.
            return RequestDataOnline<IEnumerable<string>>( null, RequestType.Tea2GetSupportedLanguages );
        }

        #endregion

        #region IUnitConversionDataSource

        /// <summary>
        /// Converts a value from one unit to another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="unitCode">The unit to convert from.</param>
        /// <param name="unitToCode">The unit to convert to.</param>
        /// <param name="outValue">the new converted value.</param>
        /// <param name="deltaNumberOfDecimals">The change in the number of decimals, 0 if there is nothing changed.</param>
        public void ConvertToUnit( double value, byte quantityCode, byte unitCode, byte unitToCode, out double outValue, out short deltaNumberOfDecimals )
        {
            List<object> data = new List<object>
            {
                value,
                quantityCode,
                unitCode,
                unitToCode
            };

            // The reply list holds the converted value at index 0 and the decimal change at index
            // 1. The casts unbox, so the deserialized elements must be exactly double and short,
            // or an InvalidCastException is thrown.
            List<object> result = RequestDataOnline<List<object>>( data, RequestType.Tea2ConvertToUnit );

            outValue = (double)result[0];
            deltaNumberOfDecimals = (short)result[1];
        }

        /// <summary>
        /// Gets all available units for a physical dimension/quantity code.
        /// </summary>
        public List<IUnit> GetUnitsForPhysicalDimension( byte quantityCode )
        {
            // The quantity code alone is the request object.
            return RequestDataOnline<List<IUnit>>( quantityCode, RequestType.Tea2GetUnitsForPhysicalDimension );
        }

        /// <summary>
        /// Gets all units
        /// </summary>
        public List<IUnit> GetAllUnits()
        {
            // No arguments, so null is sent as the request object.
            return RequestDataOnline<List<IUnit>>( null, RequestType.Tea2GetAllUnits );
        }

        #endregion

        public List<IUnit> GetAlternativeUnitsByMeasurementSystem( byte unitCode, byte quantityCode, string measurementLocaleCode )
        {
            // Sends unitCode, quantityCode and the locale code in that order.
            return RequestDataOnline<List<IUnit>>( new List<object>() { unitCode, quantityCode, measurementLocaleCode }, 
                                                   RequestType.GetAlternativeUnitsByMeasurementSystem );
        }

        /// <summary>
        /// The password bytes and encryption data travel in one container; the server computes the
        /// encrypted pair, which is returned through the out parameters.
        /// </summary>
        public void CalculateEncryptedLogin( byte passwordHigh, byte passwordLow, byte[] encryptionData, out byte encryptedPasswordHigh, out byte encryptedPasswordLow )
        {
            Tea2EncryptedLoginRequestContainer container = new Tea2EncryptedLoginRequestContainer( passwordHigh, passwordLow, encryptionData );
            Tea2EncryptedLoginResponseContainer result = RequestDataOnline<Tea2EncryptedLoginResponseContainer>( container, RequestType.Tea2EncryptedLogin );

            encryptedPasswordHigh = result.PasswordHigh;
            encryptedPasswordLow = result.PasswordLow;
        }


        /// <summary>
        /// A plain settable property; nothing in this class reads it.
        /// </summary>
        public ISignalSource SignalSource { get; set; }
    }
}
