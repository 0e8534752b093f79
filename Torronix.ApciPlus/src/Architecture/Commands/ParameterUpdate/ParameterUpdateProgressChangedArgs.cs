/*
 * Progress event data for a parameter update. Besides the percentage and user state it carries an
 * integer ECU reset count, which is passed in and stored unchanged.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    using System.ComponentModel;

    public class ParameterUpdateProgressChangedArgs : ProgressChangedEventArgs, IParameterUpdateProgressChangedArgs
    {
        internal ParameterUpdateProgressChangedArgs(int percentage, object userState, int ecuResets) : base(percentage, userState)
        {
            ECUResets = ecuResets;
        }

        public int ECUResets
        {
            get; 
            private set; 
        }

        int IParameterUpdateProgressChangedArgs.ProgressPercentage
        {
            get
            {
                return ProgressPercentage;
            }
        }

        object IParameterUpdateProgressChangedArgs.UserState
        {
            get
            {
                return this.UserState;
            }
        }
    }
}
