using System.Runtime.CompilerServices;

// ApciOnlineStorageClientData sends its requests in the internal ClientCommunication wrappers and
// logs through the internal PrivateLog.
[assembly: InternalsVisibleTo("ApciOnlineStorageClientData")]
[assembly: InternalsVisibleTo("BeldaRen.Tests")]
