/*
 * Progress data for a fingerprint request carrying a list of fingerprint entries, the overall
 * percentage and an untyped user state.
 */
using Torronix.ApciPlus.Architecture.Entities;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands.FingerprintRequest
{
    public interface IFingerprintRequestProgressChangedArgs
    {
        IList<IFingerprints> Fingerprints { get; }

        int ProgressPercentage { get; }

        object UserState { get; }
    }
}
