namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// Combination of Mid and ProductId used to fetch captions for Mids.
    /// </summary>
    public interface IMidProductIdCaptionArgument
    {
        /// <summary>
        /// Both values together form the key, so one Mid can have different captions per product.
        /// </summary>
        byte MidNumber { get; }
        int ProductId { get; }
    }
}
