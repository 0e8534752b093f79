/*
 * The software or data components an ECU reports in its application identification (data
 * identifier F181 / F182): a count byte, then per component its module type (one byte), part
 * number (8 characters) and revision (3 characters), ISO 8859-1. Components of a module type that
 * is not valid for the identification are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    [Serializable]
    public class ApplicationComponents : IApplicationComponents
    {
        internal const int PartNumberLength = 8;
        internal const int RevisionLength = 3;
        private static readonly Encoding IsoLatin1 = Encoding.GetEncoding("iso-8859-1");
        private readonly List<IApplicationComponent> components = new List<IApplicationComponent>();

        /// <summary>
        /// Reads the components from index on and moves index past them.
        /// </summary>
        internal ApplicationComponents(byte[] data, ref int index, ModuleType[] validModules)
        {
            int start = index;
            try
            {
                int count = data[index++];
                for (int i = 0; i < count; i++)
                {
                    var moduleType = (ModuleType)data[index++];
                    string partNumber = IsoLatin1.GetString(data, index, PartNumberLength).TrimEnd('\0', ' ');
                    index += PartNumberLength;
                    string revision = IsoLatin1.GetString(data, index, RevisionLength).TrimEnd('\0', ' ');
                    index += RevisionLength;
                    if (validModules == null || validModules.Contains(moduleType))
                    {
                        components.Add(new ApplicationComponent(moduleType, partNumber, revision));
                    }
                }
            }
            catch (Exception e)
            {
                Exception = e;
            }

            MessageData = data.Skip(start).Take(index - start).ToArray();
        }

        /// <summary>
        /// Keeps the identification bytes from start on as they are.
        /// </summary>
        internal ApplicationComponents(byte[] data, int start)
        {
            MessageData = data.Skip(start).ToArray();
        }

        public Exception Exception { get; }

        public int Count => components.Count;

        public byte[] MessageData { get; }

        public IApplicationComponent this[int i] => components[i];

        public IEnumerator<IApplicationComponent> GetEnumerator()
        {
            return components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One software or data component: module type, part number, revision and, once looked up,
    /// its caption (or the exception the lookup met).
    /// </summary>
    [Serializable]
    public class ApplicationComponent : IApplicationComponent
    {
        private ITextPropertyValue caption;

        public ApplicationComponent(ModuleType moduleType, string partNumber, string revision)
        {
            ModuleType = moduleType;
            PartNumber = partNumber;
            Revision = revision;
        }

        public ModuleType ModuleType { get; }

        public string PartNumber { get; }

        public string Revision { get; }

        public string Caption => caption?.ToString();

        public Exception Exception { get; private set; }

        public void SetCaption(ITextPropertyValue caption)
        {
            this.caption = caption;
        }

        public void SetCaption(Exception exception)
        {
            Exception = exception;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", ModuleType, PartNumber, Revision);
        }
    }
}
