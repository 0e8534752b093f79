/*
 * Progress report for fault clearing that carries clearing progress entries with the percentage
 * and user state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public class FaultClearingProgressChangedArgs: ProgressChangedEventArgs, IFaultClearingProgressChangedArgs
    {
        private IList<IFaultClearingProgress> progressItems = null;

        internal FaultClearingProgressChangedArgs(IList<IFaultClearingProgress> progressItems, Int32 progressPercentage, Object userState) 
            : base(progressPercentage, userState)
        {
            // The list is stored as given, so ProgressItems returns the caller's own list object,
            // or null if null was passed.
            this.progressItems = progressItems;
        }

        public IList<IFaultClearingProgress> ProgressItems
        {
            get { return progressItems; }
        }

        #region IFaultClearingProgressChangedArgs Members

        Int32 IFaultClearingProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object IFaultClearingProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }

        #endregion
    }
}
