/*
 * Progress event data for a vehicle-wide parameter update. It pairs the overall percentage and
 * user state with a dictionary from string keys to integer progress values.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ParameterUpdate
{
    using System.ComponentModel;
    using System.Collections.Generic;

    public class VehicleParameterUpdateProgressChangedArgs : ProgressChangedEventArgs, IVehicleParameterUpdateProgressChangedArgs
    {
        internal VehicleParameterUpdateProgressChangedArgs(int percentage, object userState, Dictionary<string, int> nodeprogresses) : base(percentage, userState)
        {
            NodeProgresses = nodeprogresses;
        }

        /// <summary>
        /// Stored as the very dictionary passed in, with no copy or null check, so later changes by
        /// its owner show through here.
        /// </summary>
        public Dictionary<string, int> NodeProgresses
        {
            get;
            private set;
        }

        int IVehicleParameterUpdateProgressChangedArgs.ProgressPercentage
        {
            get
            {
                return ProgressPercentage;
            }
        }

        object IVehicleParameterUpdateProgressChangedArgs.UserState
        {
            get
            {
                return UserState;
            }
        }
    }
}
