/*
 * Looks up captions for a list of MID and product ID pairs in one call.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2.Entities;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    public interface IMidCaptionDataSource
    {
        IMidCaptionResults GetMidCaptions(IList<IMidProductIdCaptionArgument> mids);
    }
}
