/*
 * Result of pre-programming steps, exposing a list of errors.
 */
using System;
using System.Collections.Generic;


namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IPreProgrammingResult
    {
        IList<Exception> Errors { get; }
    }
}
