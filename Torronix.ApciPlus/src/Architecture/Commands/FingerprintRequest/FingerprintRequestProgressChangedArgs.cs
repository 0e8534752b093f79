/*
 * Progress report for a fingerprint request carrying the fingerprints passed in with the
 * percentage and user state. The explicit interface members return the inherited values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.FingerprintRequest
{
    public class FingerprintRequestProgressChangedArgs: ProgressChangedEventArgs, IFingerprintRequestProgressChangedArgs
    {
        private IList<IFingerprints> fingerprints = null;

        internal FingerprintRequestProgressChangedArgs(IList<IFingerprints> fingerprints, Int32 progressPercentage, Object userState) 
            :base(progressPercentage, userState)
        {
            // Stored by reference without a copy, so Fingerprints returns the same list the caller
            // supplied, or null if null was passed.
            this.fingerprints = fingerprints;
        }

        public IList<IFingerprints> Fingerprints
        {
            get { return fingerprints; }
        }

        #region IFingerprintRequestProgressChangedArgs Members

        Int32 IFingerprintRequestProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object IFingerprintRequestProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }
        #endregion
    }
}
