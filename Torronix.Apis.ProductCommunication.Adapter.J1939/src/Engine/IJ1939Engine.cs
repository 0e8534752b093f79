/*
 * Contract for the J1939 bus engine: sending PGN requests and returning the received messages
 * within a timeout, managing receive filters, claiming an address, and setting the block timeout
 * and echo mode.
 */
using System.Collections.Generic;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public interface IJ1939Engine
    {
        byte ClientAddress { get; set; }
        List<IJ1939Message> RequestPgn(byte dAddress, byte sAddress, int pgn, byte priority, int timeout, bool acknowledge = false);
        short RemoveAllFilters();
        short FiltersDiscardAll();
        short FiltersPassAll();
        short ClaimAddress();
        bool SetBlockTimeout(int timeout);
        bool SetEchoMode(short echoMode);
    }
}
