/*
 * Selects the parameters of the nodes named by pairs of MSW part number and node family. The
 * pairs come from the constructors or from SetMswAndNodeFamiliesFromVehicle, which rebuilds them
 * from a vehicle's nodes. ToString prints them comma-separated, and Clone returns a filter with
 * its own list of the same pairs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.ParameterRequest
{
    /// <summary>
    /// This filter selects the parameters that are bound in a node
    /// matching the specified MSW and nodeFamily
    /// </summary>
    [Serializable]
    public class ParameterMswNodeFamilyFilter : ITea2PlusParameterFilter
    {
        /// <summary>
        /// Kept in insertion order and never deduplicated. MswsAndFamilies returns this list
        /// itself, so callers may change it.
        /// </summary>
        private readonly List<Pair<string, ushort>> mswsAndFamilies = new List<Pair<string, ushort>>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public ParameterMswNodeFamilyFilter()
        {
        }

        /// <summary>
        /// Constructor which accepts an array of MSW and Node Families
        /// </summary>
        /// <param name="mswsAndFamilies"></param>
        public ParameterMswNodeFamilyFilter(IEnumerable<Pair<string, ushort>> mswsAndFamilies)
        {
            // Both the IEnumerable and the params constructors end here; the params one casts its
            // array to IEnumerable to reach this overload instead of itself. Either way the given
            // pairs are copied into this filter's own list.
            this.mswsAndFamilies.AddRange(mswsAndFamilies);
        }


        /// <summary>
        /// Constructor which accepts an array of MSW and Node Families
        /// </summary>
        /// <param name="mswsAndFamilies"></param>
        public ParameterMswNodeFamilyFilter(params Pair<string, ushort>[] mswsAndFamilies)
            : this((IEnumerable<Pair<string, ushort>>)mswsAndFamilies)
        {
        }

        public List<Pair<string, ushort>> MswsAndFamilies
        {
            get { return mswsAndFamilies; }
        }

        /// <summary>
        /// This method uses a vehicle's nodes to initialize the filter
        /// </summary>
        /// <param name="vehicle"></param>
        public void SetMswAndNodeFamiliesFromVehicle(IVehicle vehicle)
        {
            // Clearing first makes the call a replacement rather than an append, so calling it
            // twice does not double the entries. The loop casts each node to Tea2PlusNode, so a
            // node of another type throws InvalidCastException partway through, leaving only the
            // pairs read so far.
            mswsAndFamilies.Clear();

            // get all the nodes of the vehicle
            foreach (Tea2PlusNode node in vehicle.Nodes)
            {
                // add the msw and family to the filter
                mswsAndFamilies.Add(new Pair<string, ushort>(node.MswPartnumber, node.NodeName.NodeFamily));
            }
        }

        object IFilter.Clone()
        {
            return Clone();
        }

        public ParameterMswNodeFamilyFilter Clone()
        {
            // The constructor copies these pairs into a fresh list, so adding or removing pairs on
            // the clone leaves this filter unchanged.
            return new ParameterMswNodeFamilyFilter(mswsAndFamilies);
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // Example: two pairs print as ParameterMswNodeFamilyFilter([p1],[p2]) using each Pair's own
            // text. A single pair prints without brackets, and an empty list prints as
            // ParameterMswNodeFamilyFilter().
            bool hasBrackets = MswsAndFamilies.Count > 1;
            foreach (var kvp in MswsAndFamilies)
            {
                if (result.Length > 0)
                {
                    result.Append(',');
                }

                if (hasBrackets)
                {
                    result.Append(string.Format("[{0}]", kvp));
                }
                else
                {
                    result.Append(kvp.ToString());
                }
            }

            return string.Format("{0}({1})", GetType().Name, result);
        }
    }
}
