/*
 * Confirmation holder for any service: the constructor forwards every header field to the base
 * unchanged, and the caller fills Parameters afterwards.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer
{
    public class GenericConfirmParams : BaseConfirmParams
    {
        public byte[] Parameters;
        public GenericConfirmParams(AI ai, byte si, Result result, byte? subFunction)
            : base(ai, si, result, subFunction)
        {

        }
    }
}
