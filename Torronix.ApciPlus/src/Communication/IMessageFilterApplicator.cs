namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Work with using the Visitor Pattern for filters.
    /// </summary>    
    public interface IMessageFilterApplicator
    {
        /// <summary>
        /// One overload per filter type. Adding a filter type requires adding an overload here.
        /// </summary>
        void ApplyFilter(IIso11898CanIdentifierFilter filter);
        void ApplyFilter(IIso15765AddressFilter filter);
        void ApplyFilter(ISaeJ1587MidFilter filter);
    }
}
