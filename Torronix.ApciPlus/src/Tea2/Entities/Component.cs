/*
 * One hardware or software component of a Tea2 ECU: its part number and issue, the kind of module
 * it is and its caption, or the exception that made reading it fail. A CSW component lists the
 * sub CSWs it is made of.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2.Entities
{
    [Serializable]
    public class Component : IComponent
    {
        public Component(ModuleType moduleType, string caption, string partNumber, string issue)
        {
            ModuleType = moduleType;
            Caption = caption;
            PartNumber = partNumber;
            Issue = issue;
        }

        public Component(ModuleType moduleType, string caption, Exception exception)
        {
            ModuleType = moduleType;
            Caption = caption;
            Exception = exception;
        }

        public string PartNumber { get; }

        public string Issue { get; }

        public ModuleType ModuleType { get; }

        public string Caption { get; }

        public Exception Exception { get; }

        /// <summary>
        /// The sub CSWs of a CSW component; empty for other components.
        /// </summary>
        public IList<IComponent> SubComponents { get; } = new List<IComponent>();

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", ModuleType, PartNumber, Issue);
        }
    }
}
