/*
 * Relays first frame arrivals to subscribers of its Indication event; the frame server calls
 * Invoke, and nothing happens when no handler is attached.
 */
using System;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class FirstFrameServer : IUSDataFF, IDisposable
    {
        public FirstFrameServer()
        {
        }

        public void Dispose()
        {
        }

        public event USDataFF.IndicationDelegate Indication;

        public void Invoke(MessageType mType, AI n_ai, uint length, uint timeStamp)
        {
            if( Indication != null )
                Indication( mType, n_ai, length, timeStamp );
        }
    }
}
