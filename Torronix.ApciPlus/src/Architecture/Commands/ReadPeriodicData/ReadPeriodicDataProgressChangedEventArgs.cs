/*
 * Progress event data for periodic data reads. It carries the list of samples gathered for this
 * report along with the percentage and user state.
 */
namespace Torronix.ApciPlus.Architecture.Commands.ReadPeriodicData
{
    using System.Collections.Generic;
    using System.ComponentModel;

    public class ReadPeriodicDataProgressChangedEventArgs : ProgressChangedEventArgs, IReadPeriodicDataProgressChangedEventArgs
    {
        private readonly List<PeriodicDataSample> progressItems;

        internal ReadPeriodicDataProgressChangedEventArgs(List<PeriodicDataSample> progressItems, int progressPercentage, object userState) : base(progressPercentage, userState)
        {
            this.progressItems = progressItems;
        }

        /// <summary>
        /// Exposes the same list object that was passed at construction. Changes a handler makes to
        /// it are visible to every other holder of that list.
        /// </summary>
        public List<PeriodicDataSample> ProgressItems
        {
            get { return this.progressItems; }
        }

        int IReadPeriodicDataProgressChangedEventArgs.ProgressPercentage
        {
            get { return ProgressPercentage; }
        }

        object IReadPeriodicDataProgressChangedEventArgs.UserState
        {
            get { return UserState; }
        }
    }
}
