/*
 * Filter that selects on-vehicle tests by a list of test codes, kept in a mutable list that
 * callers edit directly.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest
{
    /// <summary>
    /// Provides a base filter for building
    /// </summary>
    [Serializable]
    public class TestCodeFilter : ITestFilter
    {
        private readonly List<string> ovtCodes = new List<string>();

        public TestCodeFilter()
        {

        }

        public TestCodeFilter(IEnumerable<String> codes)
        {
            // The codes are copied into the filter's own list, so later changes to the source
            // sequence do not affect the filter.
            this.ovtCodes.AddRange(codes);
        }

        /// <summary>
        /// Gets the codes of the on-vehicle tests to include in the filter.
        /// Use this property to directly change the item in the filter.
        /// </summary>
        public List<String> OvtCodes
        {
            get { return ovtCodes; }
        }

        #region IFilter Members
        object IFilter.Clone()
        {
            return Clone();
        }

        public TestCodeFilter Clone()
        {
            // The clone gets a new list with the same codes, so editing one filter's OvtCodes
            // leaves the other unchanged.
            return new TestCodeFilter(ovtCodes);
        }
        #endregion

        public override string ToString()
        {
            FormattedArray<string> formattedArray = new FormattedArray<string>("{0}", ",", this.OvtCodes.ToArray());

            // GetType supplies the name, so a derived filter prints its own class name before the
            // formatted codes.
            return String.Format("{0}({1})", this.GetType().Name, formattedArray);
        }

    }
}
