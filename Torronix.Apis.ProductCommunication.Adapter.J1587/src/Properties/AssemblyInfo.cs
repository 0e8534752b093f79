using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Torronix.Apis.ProductCommunication.Scheduler.Activity")]
[assembly: InternalsVisibleTo("BeldaRen.Tests")]
