namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// An interface to determine and set if or if not captions are to be loaded
    /// </summary>
    public interface IWantCaptions
    {
        /// <summary>
        /// Determines and sets if captions are to be loaded.
        ///  - If this is true, any service filtering an interface that implements this will load captions
        /// </summary>
        bool LoadCaptions { get; set; }
    }
}
