/*
 * The components of a Tea2 ECU in the order they were read, with the exceptions met while reading
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Tea2.Entities
{
    [Serializable]
    public class Components : IComponents
    {
        private readonly List<IComponent> components = new List<IComponent>();

        public IComponent this[int index] => components[index];

        public int Count => components.Count;

        public List<Exception> Exceptions { get; } = new List<Exception>();

        public List<IComponent> GetSameModuleType(ModuleType moduleType)
        {
            return components.Where(c => c.ModuleType == moduleType).ToList();
        }

        /// <summary>
        /// Adds a CSW with the sub CSWs it is made of.
        /// </summary>
        public void AddCsw(string pn, string caption, IComponent[] subCsws)
        {
            var csw = new Component(ModuleType.CSW, caption, pn, null);
            foreach (IComponent subCsw in subCsws)
            {
                csw.SubComponents.Add(subCsw);
            }

            components.Add(csw);
        }

        /// <summary>
        /// Adds a component whose part number and issue are given as one text, "partnumber issue"
        /// or "partnumber-issue".
        /// </summary>
        public void Add(ModuleType type, string caption, string s)
        {
            string partNumber = s;
            string issue = null;
            int separator = s == null ? -1 : s.LastIndexOfAny(new[] { ' ', '-' });
            if (separator > 0)
            {
                partNumber = s.Substring(0, separator);
                issue = s.Substring(separator + 1);
            }

            Add(type, caption, partNumber, issue);
        }

        public void Add(ModuleType moduleType, string caption, string partnumber, string issue)
        {
            components.Add(new Component(moduleType, caption, partnumber, issue));
        }

        public IEnumerator<IComponent> GetEnumerator()
        {
            return components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
