/*
 * Represents one vehicle with its node list, fault list and parameter list, and tracks parameter
 * edits through each parameter's Changed flag. Callers edit parameters, read the edited ones with
 * GetChanges, then call CommitChanges to clear the flags. After that, GetChanges reports only
 * edits made since the last commit. Load replaces the node list from node results, and Fill hands
 * the vehicle to a results object to fill in.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Entities
{
    public class Vehicle : IVehicle
    {
        private uint faultCount;
        private NodeDictionary nodeList = new NodeDictionary();
        private FaultDictionary faultList = new FaultDictionary();
        private ParameterDictionary parameterList = new ParameterDictionary();
        private ParameterContext parameterContext;

        public Vehicle()
        { }

        /// <summary>
        /// Copies only the node and fault lists. Name, parameters, FaultCount, mode, power state
        /// and parameter context start at their defaults in the copy.
        /// </summary>
        public Vehicle(Vehicle other)
        {
            nodeList = new NodeDictionary(other.nodeList);
            faultList = new FaultDictionary(other.faultList);
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// The list of available nodes on to the vehicle.
        /// </summary>
        public IList<INode> Nodes
        {
            get { return nodeList; }
        }

        /// <summary>
        /// The list of FaultDescription present on vehicle.
        /// </summary>
        public IList<IFault> Faults
        {
            get { return faultList; }
        }

        public IList<IParameter> Parameters
        {
            get { return parameterList; }
        }

        public IVehicleMode VehicleMode
        {
            get;
            set;
        }

        public IVehiclePowerState VehiclePowerState
        {
            get;
            set;
        }

        /// <summary>
        /// Clone the vehicle instance.
        /// </summary>
        /// <returns>Cloned instance of the object.</returns>
        public object Clone()
        {
            return new Vehicle(this);
        }

        /// <summary>
        /// Passes the vehicle to results.Fill, so the results object decides what is written into
        /// it.
        /// </summary>
        public void Fill(IResults results)
        {
            results.Fill((IVehicle)this);
        }

        /// <summary>
        /// Clears the nodes first, so after the call the node list holds exactly the nodes from
        /// nodeResults.
        /// </summary>
        public void Load(INodeResults nodeResults)
        {
            nodeList.Clear();

            foreach (INode i in nodeResults)
            {
                this.Nodes.Add(i);
            }
        }

        public void Add(IParameter param)
        {
            parameterList.Add(param);
        }

        /// <summary>
        /// Goes through Collection&lt;IParameter&gt;.Remove, which removes the first matching entry
        /// and does nothing when the parameter is absent.
        /// </summary>
        public void Remove(IParameter param)
        {
            ((Collection<IParameter>)parameterList).Remove(param);
        }
        /// <summary>
        /// Only the node list is cleared; faults, parameters and FaultCount keep their contents.
        /// </summary>
        public void Clear()
        {
            nodeList.Clear();
        }

        /// <summary>
        /// Returns a new list, so changing it does not affect the vehicle's parameter list. Changed
        /// flags are not reset here; CommitChanges does that.
        /// </summary>
        public IList<IParameter> GetChanges()
        {
            List<IParameter> changedParams = new List<IParameter>();
            foreach (IParameter p in parameterList)
            {
                if (p.Changed)
                    changedParams.Add(p);
            }
            return changedParams;
        }

        public void CommitChanges()
        {
            foreach (IParameter p in parameterList)
            {
                p.ResetChanged();
            }
        }

        #region IVehicle Members


        /// <summary>
        /// Stored on its own and not derived from the Faults list, so the two agree only if callers
        /// keep them in step.
        /// </summary>
        public uint FaultCount
        {
            get
            {
                return this.faultCount;
            }
            set
            {
                this.faultCount = value;
            }
        }

        #endregion

        public override string ToString()
        {
            if (!String.IsNullOrEmpty(this.Name))
                return this.Name;

            return "Unnamed vehicle";
        }




        #region IVehicle Members


        public IParameterContext ParameterContext
        {
            get
            {
                return this.parameterContext;
            }
            set
            {
                // The as-cast stores null for any IParameterContext that is not a
                // ParameterContext.
                this.parameterContext = value as ParameterContext;
            }
        }

        #endregion
    }
}
