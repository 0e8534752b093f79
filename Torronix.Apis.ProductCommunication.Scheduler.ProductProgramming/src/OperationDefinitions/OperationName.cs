namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions
{
    /// <summary>
    /// Names the kind of an operation definition; the cached state stores it to rebuild the definition.
    /// </summary>
    internal enum OperationName
    {
        Campaign,
        Update,
        Preload,
        Recovery,
        Replace,
        AccessoryKit
    }
}
