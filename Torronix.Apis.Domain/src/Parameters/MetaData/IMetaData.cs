namespace Torronix.Apis.Domain.Parameters.MetaData
{
    /// <summary>
    /// Describes the shape of a parameter's value (scalar, enum, struct, array …).
    /// </summary>
    public interface IMetaData
    {
    }
}
