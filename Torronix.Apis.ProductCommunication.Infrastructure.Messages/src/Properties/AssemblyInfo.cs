using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Adapter.Common")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Adapter.Iso15765")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Adapter.J1587")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Adapter.J1939")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Activity")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Parameters")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Routines")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Nodes")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Faults")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Products")]
[assembly: InternalsVisibleTo("BeldaRen.Tests")]
