/*
 * Progress event data for the set-normal-mode command, carrying only a percentage and user state.
 * Both reach interface consumers through explicit members that forward to
 * ProgressChangedEventArgs.
 */
namespace Torronix.ApciPlus.Architecture.Commands.SetEcuNormalMode
{
    using System.ComponentModel;

    public class SetEcuNormalModeProgressChangedArgs : ProgressChangedEventArgs, ISetEcuNormalModeProgressChangedArgs
    {
        internal SetEcuNormalModeProgressChangedArgs(
            int progressPercentage,
            object userState)
            : base(progressPercentage, userState)
        {
        }

        int ISetEcuNormalModeProgressChangedArgs.ProgressPercentage
        {
            get
            {
                return ProgressPercentage;
            }
        }

        object ISetEcuNormalModeProgressChangedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
