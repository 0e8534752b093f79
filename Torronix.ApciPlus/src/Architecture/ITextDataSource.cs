using System;
using System.Collections;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Text lookup by id; the returned dictionary maps each text id to its translated caption.
    /// </summary>
    public interface ITextDataSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Using the supplied IDs, attempts to retrieve captions and returns them inside of a Dictionary along with their IDs
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        Dictionary<uint, string> FillWithTranslatedCaptions(IEnumerable<ITextPropertyValue> ids);
    }
}
