/*
 * Lets an applicator act on this filter; the applicator has one ApplyFilter overload for each
 * filter kind.
 */
namespace Torronix.ApciPlus.Communication
{
    public interface IMessageFilter
    {
        void Apply(IMessageFilterApplicator applicator);
    }
}
