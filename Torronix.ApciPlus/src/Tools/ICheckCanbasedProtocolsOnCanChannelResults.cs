/*
 * Results of checking a CAN channel, giving ISO 15765 and J1939 results.
 */
using Torronix.ApciPlus.Architecture.Commands;

namespace Torronix.ApciPlus.Tools
{
    internal interface ICheckCanbasedProtocolsOnCanChannelResults
    {
        IIso15765Result GetIso15765Result();

        IJ1939Result GetIsoJ1939Result();
    }
}
