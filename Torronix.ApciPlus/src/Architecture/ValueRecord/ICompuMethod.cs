namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Describes the conversion between physical and internal values.
    /// </summary>
    public interface ICompuMethod : System.IEquatable<ICompuMethod>
    {
        /// <summary>
        /// Conversion formula from internal to physical value
        /// </summary>
        ICompuMethodFormula InternalToPhysicalFormula { get; }
        /// <summary>
        /// Conversion formula from physical to internal value
        /// </summary>
        ICompuMethodFormula PhysicalToInternalFormula { get; }
    }
}
