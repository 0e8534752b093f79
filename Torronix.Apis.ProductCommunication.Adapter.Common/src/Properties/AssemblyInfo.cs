using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Adapter.Iso15765")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Adapter.J1587")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Adapter.J1939")]
[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Activity")]
[assembly: InternalsVisibleTo("BeldaRen.Tests")]
