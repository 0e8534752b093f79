/*
 * Progress event data for a traffic request, carrying just the percentage and user state. Both are
 * forwarded through explicit interface members to the ProgressChangedEventArgs base.
 */
namespace Torronix.ApciPlus.Architecture.Commands.TrafficRequest
{
    using System.ComponentModel;

    public class TrafficRequestProgressChangedArgs : ProgressChangedEventArgs, ITrafficRequestProgressChangedArgs
    {
        internal TrafficRequestProgressChangedArgs(int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
        }

        int ITrafficRequestProgressChangedArgs.ProgressPercentage
        {
            get { return ProgressPercentage; }
        }

        object ITrafficRequestProgressChangedArgs.UserState
        {
            get { return UserState; }
        }
    }
}
