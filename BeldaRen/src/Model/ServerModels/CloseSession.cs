/*
 * Holds one status string, filled from a JSON key named status.
 */
using Newtonsoft.Json;

namespace BeldaRen.Model.ServerModels
{
    public class CloseSession
    {
        public string status { get; set; }
    }
}
