/*
 * Builds a request frame from the identifier passed in followed by Parameters byte for byte; a
 * null Parameters yields a frame holding only the identifier.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    public class GenericRequestParams : BaseRequestParams
    {
        public byte[] Parameters;
        public override byte[] GetMessage(byte SI)
        {
            var message = new List<byte>();
            message.Add(SI);
            if (Parameters != null)
            {
                message.AddRange(Parameters);
            }
            return message.ToArray();
        }
    }
}
