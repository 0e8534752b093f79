/*
 * Holds the state and storage bookkeeping shared by matrix records: a size, an axis parameter
 * code, a DataStorage and an index that gives the record's starting offset in that storage.
 * Derived types supply TotalSize and the cloning rules. CreateStorage allocates TotalSize values
 * and passes the storage down through SetStorage. Change tracking works on the slice of storage
 * that starts at index, so several record objects can view different parts of one storage.
 */
using System;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    internal abstract class MatrixBase : IHaveStorage
    {
        protected int size;
        protected string axisParameterCode;
        protected DataStorage storage;

        public abstract void SetStorage(DataStorage storage);

        public abstract RecordType RecordType { get; }

        public abstract int NumberOfDimensions { get; }

        public abstract bool IsLeaf { get; }

        public abstract int TotalSize { get; }
        
        public abstract int DataSize { get; }

        public abstract bool Equals(IValueRecord other);
        public abstract object Clone();
        public abstract MatrixBase CloneWithSameStorage();
        public abstract MatrixBase Clone(DataStorage clone);
        /// <summary>
        /// Starting offset into storage. The constructor sets it, and SetIndex lets the dimension
        /// indexer point a clone at one element.
        /// </summary>
        protected int index = -1;

        protected MatrixBase(int index, int size, string axisParameterCode, DataStorage storage)
        {
            this.size = size;
            this.axisParameterCode = axisParameterCode;
            this.storage = storage;
            this.index = index;
        }

        /// <summary>
        /// Allocates storage holding TotalSize values and hands it through SetStorage; needed
        /// before values are written when no storage was supplied.
        /// </summary>
        internal void CreateStorage()
        {
            var storageSize = TotalSize;
            SetStorage(new DataStorage(storageSize));
        }

        public bool IsPrimitive { get { return false; } }

        public bool IsStruct { get { return false; } }

        public bool IsArray { get { return false; } }

        public bool IsMatrix { get { return true; } }

        public bool IsBitField { get { return false; } }

        public bool IsBlob { get { return false; } }

        public bool Equals(MatrixBase other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Matches on offset, size, axis code and storage, in that order.
            return other.index == index && other.size == size && Equals(other.axisParameterCode, axisParameterCode) && other.storage.Equals(storage);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((MatrixBase) obj);
        }

        /// <summary>
        /// Combines the fields with the multiply-by-397 pattern; unchecked lets the arithmetic wrap
        /// on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = index;
                result = (result * 397) ^ size;
                result = (result * 397) ^ (axisParameterCode != null ? axisParameterCode.GetHashCode() : 0);
                result = (result * 397) ^ storage.GetHashCode();
                return result;
            }
        }

        public bool HasValue { get { return storage.HasValue; } }

        /// <summary>
        /// Throws when there is no value; otherwise reports whether any of the TotalSize flags
        /// starting at index is set.
        /// </summary>
        public bool IsValueChanged
        {
            get
            {
                if (!this.storage.HasValue)
                {
                    throw new InvalidOperationException("The value record does not have a value.");
                }

                var numberOfValues = TotalSize;
                return this.storage.IsAnyValueChanged(index, numberOfValues);
            }
        }

        public string AxisParameterCode { get { return axisParameterCode; } }

        public int Size { get { return size; } }

        /// <summary>
        /// Clears TotalSize flags starting at index, for example 4 flags for TotalSize 4, so records
        /// sharing the storage keep theirs. Storage without values has no flags to clear.
        /// </summary>
        public void ResetValueChanged()
        {
            var totalSize = TotalSize;
            storage.ResetChanged(index, totalSize, false);
        }

        /// <summary>
        /// Same range rule as ResetValueChanged, but sets the flags.
        /// </summary>
        public void SetValueChanged()
        {
            var totalSize = TotalSize;
            this.storage.ResetChanged(index, totalSize, true);
        }

        /// <summary>
        /// Matches size and axis code; a null axis code matches only another null one.
        /// </summary>
        public virtual bool DefinitionEquals(IValueRecord other)
        {
            var matrixDef = other as IMatrixRecord;
            if (matrixDef != null)
            {
                if (axisParameterCode == null)
                {
                    return this.Size.Equals(matrixDef.Size) && matrixDef.AxisParameterCode == null;
                }
                return this.Size.Equals(matrixDef.Size) && this.AxisParameterCode.Equals(matrixDef.AxisParameterCode);
            }
            return false;
        }

        public double[] DataArray { get { return storage.ValueArray; } }

        /// <summary>
        /// Only the first call initializes storage; later calls leave the existing values
        /// untouched.
        /// </summary>
        public void SetValue(double[] values)
        {
            if (!storage.HasValue)
            {
                storage.CreateInitialStorage(values);
            }

        }

        public void SetIndex(int i)
        {
            index = i;
        }
    }
}
