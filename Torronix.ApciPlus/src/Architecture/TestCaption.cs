/*
 * Pairs a test code with its caption and description texts, plus captions for execution statuses
 * keyed by a byte.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Architecture
{
    [Serializable()]
    internal class TestCaption : ITestCaption
    {
        public TestCaption(string code, TextPropertyValue caption, TextPropertyValue description)
        {
            Caption = caption;
            TestCode = code;
            Description = description;
        }

        public TestCaption()
        {

        }

        public string TestCode { get; internal set; }

        public ITextPropertyValue Caption { get; internal set; }

        public ITextPropertyValue Description { get; internal set; }

        /// <summary>
        /// Neither constructor creates this dictionary, so it stays null until it is assigned.
        /// </summary>
        public Dictionary<byte, ITextPropertyValue> EcuSpecificExecutionStatusCaptions { get; internal set; }
    }
}
