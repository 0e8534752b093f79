/*
 * Result of post-programming steps, exposing a list of errors.
 */
using System;
using System.Collections.Generic;


namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IPostProgrammingResult
    {
        IList<Exception> Errors { get; }
    }
}
