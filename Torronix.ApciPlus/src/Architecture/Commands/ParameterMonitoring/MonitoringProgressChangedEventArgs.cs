/*
 * Carries one progress report of parameter monitoring: the standard percentage and user state,
 * plus a map from each parameter to a monitor sample. The map is stored as passed in, so
 * ChangedValues hands out the caller's own dictionary. The explicit interface members return the
 * values that ProgressChangedEventArgs already keeps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring
{
    public class MonitoringProgressChangedEventArgs : ProgressChangedEventArgs, IMonitoringProgressChangedEventArgs
    {
        private Dictionary<IParameter, MonitorSample> currentHistories;

        internal MonitoringProgressChangedEventArgs(Dictionary<IParameter, MonitorSample> currentHistories, int progressPercentage, Object userState) 
            : base(progressPercentage, userState)
        {
            this.currentHistories = currentHistories;
        }

        public Dictionary<IParameter, MonitorSample> ChangedValues { get { return currentHistories; } }

        #region IMonitoringProgressChangedEventArgs Members
        Int32 IMonitoringProgressChangedEventArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object IMonitoringProgressChangedEventArgs.UserState
        {
            get { return this.UserState; }
        }
        #endregion

    }
}
