/*
 * Progress report for a parameter control command carrying a percentage and user state. The
 * explicit interface members return the same values ProgressChangedEventArgs stores, so callers
 * holding the interface see identical data.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterControl
{
    public class ParameterControlProgressChangedArgs : ProgressChangedEventArgs, IParameterControlProgressChangedArgs
    {
        internal ParameterControlProgressChangedArgs(Int32 progressPercentage, Object userState) 
            : base(progressPercentage, userState)
        {
        }

        #region IParameterControlProgressChangedArgs Members
        Int32 IParameterControlProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object IParameterControlProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }

        #endregion
    }
}
