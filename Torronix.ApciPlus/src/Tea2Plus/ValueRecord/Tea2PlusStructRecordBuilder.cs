/*
 * Collects named, labelled members into a struct record and keeps the builder made for each one.
 * Every Add method makes a child builder whose record has this struct's record as parent. The
 * shared AddMember step files that child record under the name and label, then appends the builder
 * to a list. Enumeration walks that list in the order members were added.
 */
using System.Collections;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    internal sealed class Tea2PlusStructRecordBuilder : IStructRecordBuilder
    {

        /// <summary>
        /// The struct record being built, which is also passed to every child builder as its
        /// parent.
        /// </summary>
        private readonly Tea2PlusStructRecord record;
        /// <summary>
        /// Builders of the added members, in the order they were added, which is what enumeration
        /// yields.
        /// </summary>
        private readonly List<IValueRecordBuilder> builders;
        /// <summary>
        /// Names of the added members, kept at the same positions as their builders.
        /// </summary>
        private readonly List<string> names = new List<string>();

        public Tea2PlusStructRecordBuilder()
        {
            record = new Tea2PlusStructRecord();
            builders = new List<IValueRecordBuilder>();
        }

        /// <summary>
        /// AddStructMember uses this constructor for nested structs, passing its own record as the
        /// parent.
        /// </summary>
        public Tea2PlusStructRecordBuilder(Tea2PlusValueRecord parent)
        {
            record = new Tea2PlusStructRecord(parent);
            builders = new List<IValueRecordBuilder>();
        }

        /// <summary>
        /// Each Add method makes the child builder, registers it, and returns it so the caller can
        /// fill in that member's own values.
        /// </summary>
        public IScalarRecordBuilder AddScalarMember(string name, ITextPropertyValue text)
        {
            IScalarRecordBuilder result = new Tea2PlusScalarRecordBuilder(record);
            AddMember(name, text, result);
            return result;
        }

        public IEnumRecordBuilder AddEnumMember(string name, ITextPropertyValue text)
        {
            IEnumRecordBuilder result = new Tea2PlusEnumRecordBuilder(record);
            AddMember(name, text, result);
            return result;
        }

        public IStringRecordBuilder AddStringMember(string name, ITextPropertyValue text)
        {
            IStringRecordBuilder result = new Tea2PlusStringRecordBuilder(record);
            AddMember(name, text, result);
            return result;
        }

        public IBitFieldRecordBuilder AddBitFieldMember(string name, ITextPropertyValue text)
        {
            IBitFieldRecordBuilder result = new Tea2PlusBitFieldRecordBuilder(record);
            AddMember(name, text, result);
            return result;
        }

        public IStructRecordBuilder AddStructMember(string name, ITextPropertyValue text)
        {
            IStructRecordBuilder result = new Tea2PlusStructRecordBuilder(record);
            AddMember(name, text, result);
            return result;
        }

        public IArrayRecordBuilder AddArrayMember(string name, ITextPropertyValue text)
        {
            IArrayRecordBuilder result = new Tea2PlusArrayRecordBuilder(record);
            AddMember(name, text, result);
            return result;
        }

        public IBlobRecordBuilder AddBlobMember(string name, ITextPropertyValue text)
        {
            IBlobRecordBuilder result = new Tea2PlusBlobRecordBuilder(record);
            AddMember(name, text, result);
            return result;
        }

        public IBoolRecordBuilder AddBooleanMember(string name, ITextPropertyValue text)
        {
            IBoolRecordBuilder result = new Tea2PlusBoolRecordBuilder(record);
            AddMember(name, text, result);
            return result;
        }

        /// <summary>
        /// The child's record is filed first and the builder is kept second. The label and record
        /// are cast with as, so a value of another type reaches Add as null.
        /// </summary>
        private void AddMember(string name, ITextPropertyValue text, IValueRecordBuilder result)
        {
            Record.Add(name, text as TextPropertyValue, result.Record as Tea2PlusValueRecord);
            builders.Add(result);
            names.Add(name);
        }

        public void Remove(ITextPropertyValue name)
        {
            // The label is cast to TextPropertyValue and then converted to a string to find the
            // member in the record; the builders of the members removed there leave the list too.
            string key = (string)(name as TextPropertyValue);
            record.Remove(key);
            for (int index = names.Count - 1; index >= 0; index--)
            {
                if (names[index] == key)
                {
                    names.RemoveAt(index);
                    builders.RemoveAt(index);
                }
            }
        }

        public void RemoveAll()
        {
            // Clearing both together keeps enumeration matched to the emptied record.
            record.RemoveAll();
            builders.Clear();
            names.Clear();
        }

        public IEnumerator<IValueRecordBuilder> GetEnumerator()
        {
            return builders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return builders.GetEnumerator();
        }

        /// <summary>
        /// Returns the same instance as the typed Record property, which AddMember uses to reach
        /// Add.
        /// </summary>
        IValueRecord IValueRecordBuilder.Record
        {
            get
            {
                return record;
            }
        }

        public Tea2PlusStructRecord Record
        {
            get
            {
                return record;
            }
        }
    }
}
