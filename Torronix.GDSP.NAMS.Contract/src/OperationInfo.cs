/*
 * An operation given by action type and details, with an optional change kind.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class OperationInfo
    {
        public OperationChangesType? Changes { get; set; }
        public OperationDetails Details { get; set; }
        public ActionType Name { get; set; }
    }
}
