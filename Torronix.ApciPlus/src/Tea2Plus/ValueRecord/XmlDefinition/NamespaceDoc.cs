namespace Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition
{
///////////////////////////////////////////////////////////////////////////////////////////////////
    #region Dummy class for class documentation
////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Documentation of the XmlDefinition namespace.
    /// </summary>
    /// <remarks>
    /// This is a dummy class for documentation of the 
    /// namespace. It is never used.
    /// </remarks>
    class NamespaceDoc
    {
    }
}
#endregion Dummy class for class documentation
