namespace Torronix.GDSP.NAMS.Contract
{
    /// <summary>
    /// Identifies a node in NAMS data; NodeIdConverter picks the concrete type from the JSON fields.
    /// </summary>
    public interface INodeId
    {
    }
}
