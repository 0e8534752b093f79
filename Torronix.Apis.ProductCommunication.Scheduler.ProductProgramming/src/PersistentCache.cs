using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Torronix.Apis.Fido;
using Torronix.Apis.Logging;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// Stores each operation's state as a JSON file named "CachedProgramming_&lt;operationId&gt;",
    /// so one file per operation and a later save for the same id replaces the earlier one in the
    /// repository.
    /// </summary>
    internal class PersistentCache : IPersistentCache
    {
        /// <summary>
        /// Listing filters files by this prefix, so changing it hides every state file written
        /// under the old prefix.
        /// </summary>
        public static string KeyPrefix = "CachedProgramming";

        private readonly IFileRepository repository;
        private readonly ILog logger;

        public PersistentCache(IFileRepository repository, ILog logger)
        {
            this.repository = repository;
            this.logger = logger;
        }

        /// <summary>
        /// Save state data in the cache
        /// </summary>
        /// <param name="operationId">OperatinoId used as key to identify the object from the cache</param>
        /// <param name="stateDataObj">State Data Object to be stored in the cache</param>
        public void Save(Guid operationId, dynamic stateDataObj)
        {
            repository.WriteFile(GetCacheKey(operationId),
                new MemoryStream(Encoding.UTF8.GetBytes(
                    JsonConvert.SerializeObject(stateDataObj))));
        }

        /// <summary>
        /// Cleans the state data from the cache
        /// </summary>
        /// <param name="operationId">Identifier that is showed to the user and identifies a file operation</param>
        public void Clear(Guid operationId)
        {
            string key = GetCacheKey(operationId);
            if (repository.ContainsFile(key))
            {
                repository.DeleteFile(new List<string>() { key });
            }
        }

        /// <summary>
        /// Extracts the state data from the cache
        /// </summary>
        /// <param name="operationId">Identifier that is showed to the user and identifies a file operation</param>
        /// <returns>Cached state data as JObject</returns>
        public dynamic Extract(Guid operationId)
        {
            var cacheKey = GetCacheKey(operationId);
            if (!repository.ContainsFile(cacheKey))
            {
                // A missing file yields an empty object rather than null, so callers cannot tell
                // "never saved" from "saved empty" without checking its contents.
                return new Newtonsoft.Json.Linq.JObject();
            }
            using (Stream cachedStream = repository.GetFile(cacheKey))
            {
                return Deserialize(cachedStream);
            }
        }

        /// <summary>
        /// List all data in the cache matching the key for dynamic programming
        /// </summary>
        public List<dynamic> ListDynamicProgramming()
        {
            List<dynamic> res = new List<dynamic>();
            // Files are listed once and re-checked below, because a file can be cleared between
            // the listing and the read.
            List<string> cachedFiles = repository.ListFiles().Where(s => s.StartsWith(KeyPrefix)).ToList();
            foreach (string key in cachedFiles)
            {
                if (repository.ContainsFile(key))
                {
                    using (Stream s = repository.GetFile(key))
                    {
                        res.Add(Deserialize(s));
                    }
                }
            }
            return res;
        }

        private dynamic Deserialize(Stream s)
        {
            try
            {
                using (StreamReader streamReader = new StreamReader(s))
                using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                {
                    var serializer = new JsonSerializer();
                    return serializer.Deserialize(jsonTextReader);
                }
            }
            catch (Exception e)
            {
                // A corrupt file becomes an object with only "errorMessage", so one bad file does
                // not stop listing or resuming the others.
                logger.Error($"Deserialize exception:{e.Message}");
                dynamic errorCache = new Newtonsoft.Json.Linq.JObject();
                errorCache.errorMessage = e.Message;
                return errorCache;
            }
        }

        private static string GetCacheKey(Guid operationId)
        {
            // Example: prefix plus "_" plus the default Guid format, e.g.
            // "CachedProgramming_00000000-0000-0000-0000-000000000000".
            return $"{KeyPrefix}_{operationId}";
        }
    }
}
