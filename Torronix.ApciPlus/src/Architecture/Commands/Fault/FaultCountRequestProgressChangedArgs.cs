/*
 * Progress report for a fault count request that carries the fault counts passed in, with the
 * percentage and user state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Commands.Fault;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public class FaultCountRequestProgressChangedArgs: ProgressChangedEventArgs, IFaultCountRequestProgressChangedArgs
    {
        private IList<IFaultCount> faultCounts = null;

        internal FaultCountRequestProgressChangedArgs(IList<IFaultCount> faultCounts, Int32 progressPercentage, Object userState) 
            : base(progressPercentage, userState)
        {
            // Kept by reference, so FaultCounts returns the same list the caller passed, and later
            // changes to it show through.
            this.faultCounts = faultCounts;
        }

        public IList<IFaultCount> FaultCounts
        {
            get { return faultCounts; }
        }

        #region IFaultCountRequestProgressChangedArgs Members

        Int32 IFaultCountRequestProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object IFaultCountRequestProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }

        #endregion
    }
}
