/*
 * Progress event data for a log request, holding only a percentage and user state. Both are
 * forwarded through explicit interface members from the ProgressChangedEventArgs base.
 */
namespace Torronix.ApciPlus.Architecture.Commands.VceLogRequest
{
    using System.ComponentModel;

    public class VceLogRequestProgressChangedArgs : ProgressChangedEventArgs, IVceLogRequestProgressChangedArgs
    {
        internal VceLogRequestProgressChangedArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }

        int IVceLogRequestProgressChangedArgs.ProgressPercentage
        {
            get { return ProgressPercentage; }
        }

        object IVceLogRequestProgressChangedArgs.UserState
        {
            get { return UserState; }
        }
    }
}
