/*
 * Progress report for a test run that keeps progress in parts per ten thousand alongside the whole
 * percentage, together with the asynchronous start result. Accumulate merges a newer report into
 * this one and returns a fresh report combining both.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun
{
    public class TestRunProgressChangedArgs : ProgressChangedEventArgs, ITestRunProgressChangedArgs
    {
        /// <summary>
        /// The base percentage uses integer division by 100, so 4567 parts per ten thousand becomes
        /// 45 percent while ProgressPartsPerTenThousand keeps 4567.
        /// </summary>
        internal TestRunProgressChangedArgs(Int32 progressBasisPoints, Object userState, AsyncStartResult asyncStartResult)
            : base(progressBasisPoints/100, userState)
        {
            ProgressPartsPerTenThousand = progressBasisPoints;
            AsyncStartResult = asyncStartResult;
        }

        public Int32 ProgressPartsPerTenThousand { get; private set; }

        public AsyncStartResult AsyncStartResult { get; internal set; }


        /// <summary>This method accumulates a <c>TestRunProgressChangedArgs</c> with the current instance</summary>
        /// <remarks>
        ///You should use this method whenever you want to join two or more
        ///<c>TestRunProgressChangedArgs</c> to one single object. This is usefull 
        ///when using <c>TestOptions.MaintainStateOnProgress</c>
        /// and you<c>TestRunProgressChangedArgs</c>objects.
        /// </remarks>
        /// <param name="args">The <c>TestRunProgressChangedArgs</c> to accumulate</param>
        /// <returns>A new <c>TestRunProgressChangedArgs</c> comtaining the accumulated result</returns>
        public ITestRunProgressChangedArgs Accumulate(ITestRunProgressChangedArgs args)
        {
            // An already known start result wins: it is taken from args only when this report has
            // none, so once set it survives all later reports.
            if (args.AsyncStartResult != null && AsyncStartResult == null)
            { AsyncStartResult = args.AsyncStartResult; }
            
            // This instance is changed as well, and progress always follows args, even when that
            // value is lower.
            ProgressPartsPerTenThousand = args.ProgressPartsPerTenThousand;

            return new TestRunProgressChangedArgs(args.ProgressPartsPerTenThousand, UserState, AsyncStartResult);
        }

        #region IProgressChangedArgs Members

        Int32 ITestRunProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object ITestRunProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }
        #endregion

    }
}
