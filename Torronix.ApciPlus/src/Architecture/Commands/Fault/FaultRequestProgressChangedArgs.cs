/*
 * Progress report for a fault request that carries the faults passed in, with the percentage and
 * user state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public class FaultRequestProgressChangedArgs: ProgressChangedEventArgs, IFaultRequestProgressChangedArgs
    {
        private IList<IFault> faults;

        internal FaultRequestProgressChangedArgs(IList<IFault> faults, Int32 progressPercentage, Object userState) 
            : base(progressPercentage, userState)
        {
            // Stored by reference, so Faults returns the caller's own list, or null if null was
            // passed.
            this.faults = faults;
        }

        public IList<IFault> Faults
        {
            get { return faults; }
        }

        #region IFaultRequestProgressChangedArgs Members

        Int32 IFaultRequestProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object IFaultRequestProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }

        #endregion
    }
}
