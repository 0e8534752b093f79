/*
 * Looks up part-number captions either singly as a string or in bulk, as a dictionary result that
 * can also carry errors.
 */
namespace Torronix.ApciPlus.Tea2
{
    using System.Collections.Generic;
    using Torronix.ApciPlus.Architecture;

    public interface IPartCaptionResults : ICanHaveErrors
    {
        IDictionary<string, string> Captions { get; }
    }

    public interface IPartnumberCaptionDataSource
    {
        IPartCaptionResults GetPartCaptions(IList<string> partNumbers);
        string GetPartCaption(string partNumber);
    }
}
