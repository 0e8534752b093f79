/*
 * Progress report for a request of available tests. The percentage and user state are exposed both
 * through ProgressChangedEventArgs and through the explicit interface members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest
{
    public class TestRequestProgressChangedArgs : ProgressChangedEventArgs, ITestRequestProgressChangedArgs
    {
        internal TestRequestProgressChangedArgs(IList<IOnVehicleTestDefinition> tests, Int32 progressPercentage, Object userState) 
            : base(progressPercentage, userState)
        {
            this.tests = tests;
        }

        private readonly IList<IOnVehicleTestDefinition> tests;

        public IList<IOnVehicleTestDefinition> Tests
        {
            get { return this.tests; }
        }


        #region IProgressChangedArgs Members

        Int32 ITestRequestProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object ITestRequestProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }
        #endregion
    }
}
