using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Parameters")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Routines")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Nodes")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Faults")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Products")]
