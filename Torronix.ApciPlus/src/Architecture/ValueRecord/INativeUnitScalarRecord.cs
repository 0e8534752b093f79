namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Internal interface to assist scalar classes.
    /// </summary>
    internal interface INativeUnitScalarRecord
    {
        /// <summary>
        /// Returns the default value of the scalar.
        /// </summary>
        PrimitiveValue DefaultValue { get; }
    }
}
