/*
 * One identified module with its module type, part number, revision and caption. The caption is
 * set either from a text property value or from an exception, and an exception slot is exposed as
 * well.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IApplicationComponent
    {
        ModuleType ModuleType { get; }
        String PartNumber { get; }
        String Revision { get; }
        String Caption { get; }
        Exception Exception { get; }

        void SetCaption(ITextPropertyValue caption);
        void SetCaption(Exception exception);
    }
}
