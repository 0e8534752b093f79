using System;
using System.ComponentModel;
using Torronix.ApciPlus.DoIP.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest
{
    /// <summary>
    ///     The event arguments for the doip entity request event
    /// </summary>
    internal class DoipEntityRequestProgressChangedEventArgs : ProgressChangedEventArgs
    {
        #region Public methods

        /// <summary>
        ///     Constructs an instance of this class using the specified progress percentage and user state
        /// </summary>
        /// <param name="progressPercentage">How far the operation have progressed</param>
        /// <param name="userState">State associated with this instance</param>
        public DoipEntityRequestProgressChangedEventArgs(int progressPercentage, Object userState)
            : base(progressPercentage, userState)
        {
        }

        #endregion Public methods
    }
}
