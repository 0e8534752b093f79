/*
 * Message metadata for each request; NamsRequest fills it with fixed caller and module values, the
 * device id and new GUIDs.
 */
namespace Torronix.Apis.Nams
{

    public class Header
    {
        public string Caller { get; set; }
        public string CallerVersion { get; set; }
        public string TransactionId { get; set; }
        public string ModuleVersion { get; set; }
        public string ModuleName { get; set; }
        public string MachineId { get; set; }
        public string MessageId { get; set; }
    }
}
