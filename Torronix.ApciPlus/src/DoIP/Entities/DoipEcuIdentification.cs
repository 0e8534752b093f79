/*
 * Holds an ECU identification: hardware, software and data components, chassis id, VIN, node name
 * and captions, and collected exceptions, with setters limited to the assembly. Clone assigns each
 * property reference to a new instance. The copy therefore refers to the same component objects
 * and the same Exceptions list as the original.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Tea2Plus.Entities;

namespace Torronix.ApciPlus.DoIP.Entities
{
    internal class DoipEcuIdentification : IEcuIdentification
    {
        /// <summary>
        /// Used only by Clone; copies references, not the objects behind them.
        /// </summary>
        private DoipEcuIdentification(DoipEcuIdentification other)
        {
            this.HardwareComponents = other.HardwareComponents;
            this.SoftwareComponents = other.SoftwareComponents;
            this.DataComponents = other.DataComponents;
            this.ChassisId = other.ChassisId;
            this.VIN = other.VIN;
            this.Exceptions = other.Exceptions;
            this.NodeName = other.NodeName;
            this.NodeNameCaptions = other.NodeNameCaptions;
        }

        public DoipEcuIdentification()
        {
        }

        #region IEcuIdentification

        public IHardwareComponents HardwareComponents { get; internal set; }

        public IApplicationComponents SoftwareComponents { get; internal set; }

        public IApplicationComponents DataComponents { get; internal set; }

        public IChassisIdentification ChassisId { get; internal set; }

        public IVehicleIdentificationNumber VIN { get; internal set; }

        public List<Exception> Exceptions { get; internal set; }

        public INodeName NodeName { get; internal set; }

        public INodeNameCaptions NodeNameCaptions { get; internal set; }

        #endregion

        #region IDeepCopy

        public DoipEcuIdentification Clone()
        {
            return new DoipEcuIdentification(this);
        }

        /// <summary>
        /// The interface's Clone returns the same result as the public typed Clone.
        /// </summary>
        IEcuIdentification IEcuIdentification.Clone()
        {
            return this.Clone();
        }
        #endregion
    }
}
