/*
 * Sends typed requests to an online storage server through an IClientAdapter and turns the binary
 * reply back into objects. RequestDataOnline serializes the argument into a RequestWrapper tagged
 * with the protocol version and request type. It serializes that wrapper again into a payload and
 * pairs it with metadata naming the database version, the architecture and the APCI Plus version.
 * The call blocks until the adapter answers. A reply carrying an error message becomes an
 * OnlineServerException; otherwise its data is deserialized as the requested type. Subclasses
 * supply the architecture and database version through the constructor.
 */
using System;

using Torronix.ApciPlus.ApciOnlineStorage;
using Torronix.ApciPlus.ClientCommunication;
using Torronix.ApciPlus.Serialization;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus;
using Newtonsoft.Json;

namespace ApciOnlineStorageClientData
{
    public abstract class OnlineDataSourceBase
    {
        private static readonly PrivateLog Log = new PrivateLog(typeof(OnlineDataSourceBase));

        private const int ProtocolVersion = 1;
        private readonly IClientAdapter clientAdapter;
        private readonly string architecture;
        /// <summary>
        /// These are internal, so other code in this assembly can change them; each request reads
        /// them when it is built, so a change affects every later request.
        /// </summary>
        internal string databaseVersion;
        internal int protocolVersion = ProtocolVersion;

        internal OnlineDataSourceBase( IClientAdapter clientAdapter, string architecture, string databaseVersion )
        {
            this.clientAdapter = clientAdapter;
            this.architecture = architecture;
            this.databaseVersion = databaseVersion;
        }

        /// <summary>
        /// The request data is serialized twice: first the caller's object goes into the wrapper's
        /// Data, then the whole wrapper becomes the payload bytes. The server reply follows the
        /// same shape, so T must match what the server serialized for this request type.
        /// </summary>
        internal T RequestDataOnline<T>( object req, RequestType requestType )
        {
            MetaData metaData = new MetaData
            {
                DatabaseVersion = databaseVersion,
                Architecture = architecture,
                ApciVersion = GetApciPlusVersion()
            };

            RequestWrapper wrapper = new RequestWrapper
            {
                ProtocolVersion = protocolVersion,
                RequestType = requestType,
                Data = SerializationUtility.BinaryFromObject( req )
            };

            byte[] requestBinary = SerializationUtility.BinaryFromObject( wrapper );
            
            Payload payload = new Payload { Bytes = requestBinary };            

            LogStartRequest( metaData, wrapper );

            byte[] response;
            // The finally block logs the end even when sending throws, so every start entry gets a
            // matching end entry; the exception still reaches the caller.
            try
            {
                response = SendRetrieveClientAdapter<T>( metaData, payload );
            }
            finally
            {
                LogEndRequest( metaData );
            }

            ResponseWrapper responseWrapper = SerializationUtility.BuildObjectFromBinary<ResponseWrapper>( response );
            // A null or empty error message counts as success; any other text is thrown as
            // OnlineServerException, and Data is not read.
            if( string.IsNullOrEmpty( responseWrapper.ErrorMessage ) )
            {
                return SerializationUtility.BuildObjectFromBinary<T>( responseWrapper.Data );
            }
            
            throw new OnlineServerException( responseWrapper.ErrorMessage );
        }

        private byte[] SendRetrieveClientAdapter<T>( MetaData metaData, Payload payload )
        {
            byte[] result = null;
            // The send runs on the thread pool and is waited on, so the caller blocks until the
            // reply arrives. A failure in the adapter reaches the caller wrapped in the
            // AggregateException thrown by Wait.
            var task = System.Threading.Tasks.Task.Run( () =>
            {
                System.Threading.Tasks.Task<IResponse> onlineServerResponse = clientAdapter.SendAndRetrieve( new Request(metaData, payload) );
                result = onlineServerResponse.Result.Bytes;
            } );
            task.Wait();
            return result;
        }

        private void LogStartRequest(MetaData metaData, RequestWrapper wrapper)
        {
            Log.Debug(string.Format("Request. Meta=[{0}] Data=[{1}]", metaData, wrapper));
        }

        private void LogEndRequest(MetaData metaData)
        {
            Log.Debug("Response. [" + metaData.CorrelationId + "]");
        }

        private string GetApciPlusVersion()
        {
            return ApciPlusInfo.GetVersion();
        }
        
    }

    public class OnlineServerException : Exception
    {
        public OnlineServerException( string message ) : base( message )
        {
        }
    }

    
}
