/*
 * Activation line state, read and set through the activation line methods of IIpAdapter.
 */
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Communication
{
    public enum ActivationLineState
    {
        Inactive,
        Active,
    }
}
