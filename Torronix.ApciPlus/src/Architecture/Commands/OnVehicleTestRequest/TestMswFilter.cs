/*
 * Filter that selects on-vehicle tests by main software part numbers, which can be given directly
 * or taken from the nodes of a vehicle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest
{
    [Serializable]
    public class TestMswFilter : ITestFilter
    {
        private readonly List<String> mainSoftwares = new List<string>();

        public TestMswFilter(IEnumerable<String> msws)
        {
            this.mainSoftwares.AddRange(msws);
        }

        /// <summary>
        /// Gets the main softwares to include in the filter.
        /// Use this property to directly change the item in the filter.
        /// </summary>
        public List<String> MainSoftwares
        {
            get { return mainSoftwares; }
        }

        public void SetMainSoftwaresFromVehicle(IVehicle vehicle)
        {
            // Replaces the list rather than extending it: one entry per node in the vehicle's
            // order, with duplicates kept. A vehicle without nodes leaves the filter empty.
            this.mainSoftwares.Clear();
            foreach (INode node in vehicle.Nodes)
            {
                this.mainSoftwares.Add(node.MswPartnumber);
            }
        }

        #region IFilter Members
        object IFilter.Clone()
        {
            return Clone();
        }

        public TestMswFilter Clone()
        {
            // The list is passed to the constructor, which copies it, so the clone does not share
            // its list with this filter.
            return new TestMswFilter(MainSoftwares);
        }
        #endregion

        public override string ToString()
        {
            StringBuilder filter = new StringBuilder();
            
            // Joins the part numbers with commas: A and B give TestMswFilter(A,B), and an empty
            // list gives TestMswFilter().
            foreach(String part in MainSoftwares)
            {
                if(filter.Length > 0)
                { 
                    filter.Append(','); 
                }

                filter.Append(part);
            }
            
            return String.Format("{0}({1})", this.GetType().Name, filter);
        }
    }
}
