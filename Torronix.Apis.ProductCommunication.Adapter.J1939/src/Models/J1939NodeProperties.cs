namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// What a J1939 node request reads, one level per value of the infrastructure NodeProperties
    /// and with the same numbers. All holds the bits of every other level, so HasFlag(All) is true
    /// only for All, the only level that loads node captions.
    /// </summary>
    public enum J1939NodeProperties
    {
        Unknown = 0,
        Minimal = 1,
        AllWithoutCaption = 2,
        All = 3
    }
}
