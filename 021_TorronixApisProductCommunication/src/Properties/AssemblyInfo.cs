using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Parameters")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming")]
