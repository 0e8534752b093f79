/*
 * Campaign SCC number and kit number of an operation, both optional.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class OperationDetails
    {
        public string CampaignSccNumber { get; set; }
        public string KitNumber { get; set; }
    }
}
