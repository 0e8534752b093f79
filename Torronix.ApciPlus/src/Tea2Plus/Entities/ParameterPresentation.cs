/*
 * The presentation flags a parameter must have to pass a presentation filter; the text form is the
 * flag names, comma separated.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class ParameterPresentation
    {
        public ParameterPresentation(PresentationFlags flags)
        {
            Flags = flags;
        }

        public PresentationFlags Flags { get; set; }

        public ParameterPresentation Clone()
        {
            return new ParameterPresentation(Flags);
        }

        public override string ToString()
        {
            return Flags.ToString().Replace(" ", "");
        }
    }
}
