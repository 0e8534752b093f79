namespace Torronix.GDSP.NAMS.Contract.Values
{
    /// <summary>
    /// A parameter value in NAMS data; ValueConverter picks the concrete type from the JSON fields.
    /// </summary>
    public interface IValue
    {
    }
}
