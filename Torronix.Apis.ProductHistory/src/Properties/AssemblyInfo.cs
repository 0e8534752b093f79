using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torronix.Apis.ClientServices")]
