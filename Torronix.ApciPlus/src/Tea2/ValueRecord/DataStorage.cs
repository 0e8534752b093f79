/*
 * Holds a record's raw values as an array of doubles, with a parallel array of per-element change
 * flags. Both arrays stay null until CreateInitialStorage runs, which is what HasValue reports,
 * and until then the size can still be changed. Bit-field callers treat the contents as one
 * unsigned integer. That is either a single element holding the integer, or a table of byte-sized
 * elements combined through BitConverterEx. Bit ranges are read by shifting and masking that
 * integer and written by recombining it, after which the change flags are updated.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
	internal class DataStorage
	{
		private int size;
		private double[] dataArray;
		private bool[] changed;

		public DataStorage(int size)
		{
			this.size = size;
		}

		public DataStorage()
		{
			this.size = 1;
		}

		public bool HasValue
		{
			get { return dataArray != null; }
		}

		public void CreateInitialStorage()
		{
			if (!HasValue)
			{
				// Existing values are never overwritten, so a second call does nothing.
				dataArray = new double[size];
				changed = new bool[size];
			}
		}

		internal void ResizeStorage(int newSize)
		{
			// Once values exist the size stays fixed, because the arrays were allocated with it.
			if (!HasValue)
				size = newSize;
		}

		public void CreateInitialStorage(double[] doubles)
		{
			if (doubles.Length != size)
				throw new InvalidOperationException(string.Format("Initial storage must be initialized with array of same length as size. Size: {0} doubles.Length: {1}", size, doubles.Length));
			// The caller's array is kept as it is rather than copied, and every element starts as
			// unchanged.
			dataArray = doubles;
			changed = new bool[size];
		}

		public double[] ValueArray
		{
			get { return dataArray; }
			set
			{
				// Replacing the array leaves the change flags untouched.
				if (value.Length != this.size)
					throw new ArgumentException("New array must have same length as storage size.");
				this.dataArray = value;
			}
		}

		public double GetValue(int startBit, int noOfBits, bool isTable)
		{
			// Example: integer 0xAF, startBit 4, noOfBits 3 gives 0xAF >> 4 = 0xA, then 0xA &
			// 0b111 = 2.
			ulong value = GetUlongValue(isTable);

			// Remove all not needed bits at end.
			value >>= startBit;

			//Remove all not needed bits at start.
			value &= ~(~0UL << noOfBits);

			return value;
		}

		public ulong GetUlongValue(bool isTable)
		{
			if (isTable)
				return GetUlongValue(dataArray);
			return GetUlongValue(GetValue(0));
		}

		private ulong GetUlongValue(double doubleValue)
		{
			// The cast truncates, so 5.5 becomes 5 and the 0.5 difference throws.
			ulong ulongValue = (ulong) doubleValue;
			double diff = Math.Abs(doubleValue - ulongValue);
			if (diff > 0.0d)
				throw new InvalidOperationException("Underlying value is not an integer.");
			return ulongValue;
		}

		private ulong GetUlongValue(double[] doubleValues)
		{
			// Each element is cast to a byte and must equal that byte exactly before the bytes are
			// combined into one integer.
			byte[] bytes = doubleValues.Select(d => ((byte) d)).ToArray();

			for (int i = 0; i < bytes.Length; i++)
			{
				double diff = Math.Abs(this.dataArray[i] - bytes[i]);
				if (diff > 0.0d)
					throw new InvalidOperationException("Underlying value is not a byte.");
			}
			return BitConverterEx.ToUInt64(bytes, 0, bytes.Length, false);
		}

		public double GetValue(int index)
		{
			if (index < 0)
				throw new InvalidOperationException("DataStorage with index < 0 is the root storage of an Array. No single value can be returned.");

			return this.dataArray[index];
		}

		public void SetValue(int startBit, int noOfBits, bool isTable, double value)
		{
			if (isTable)
			{
				// Table => data is implemented as array of double. Bits can cross over several doubles => first get whole Ulong value and then split it into double array.
				ulong ulongValue = GetUlongValue(dataArray);
				ulong newUlongValue = CalculateNewValue(startBit, noOfBits, ulongValue, value);
				// The new integer is split back into dataArray.Length bytes, in the reverse of the
				// order GetBytesMSBFirst returns, and a new array replaces the old one.
				dataArray = BitConverterEx.GetBytesMSBFirst(newUlongValue, dataArray.Length).Reverse().Select(b => (double)b).ToArray();

				// Every flag gets the same value because the written bits may span several bytes;
				// writing the same bits back clears them all.
				for (int i = 0; i < this.changed.Length; ++i)
					this.changed[i] = ulongValue != newUlongValue;
			}
			else
			{
				ulong oldValue = GetUlongValue(GetValue(0));
				ulong newValue = CalculateNewValue(startBit, noOfBits, oldValue, value);
				this.dataArray[0] = newValue;

				// Writing an unchanged value clears the flag, so the flag reflects only the most
				// recent write.
				this.changed[0] = oldValue != newValue;
			}
		}

		/// <summary>
		/// Example: current 0xFF, startBit 4, noOfBits 3, value 2 gives fieldMask 0x70 and
		/// valueMask 0x20; (0xFF | 0x70) &amp; (0x20 | ~0x70) = 0xAF, so bits 4 to 6 become 010 and
		/// the other bits stay. Bits of value above noOfBits are dropped.
		/// </summary>
		private ulong CalculateNewValue(int startBit, int noOfBits, ulong currentUlongValue, double value)
		{
			// OR part => key in which area of ULong we should store new value.
			ulong fieldMask = (~(~0UL << noOfBits)) << startBit;
			// AND part => Mask of data part from Value variable that should be stored.
			ulong valueMask = ((GetUlongValue(value) & ~(~0UL << noOfBits)) << startBit);
			// Calculate value.
			return (currentUlongValue | fieldMask) & (valueMask | ~fieldMask);
		}

		public void SetValue(int index, double value)
		{
			if (dataArray == null)
				throw new InvalidOperationException("Must have value to be able to set value.");

			// The flag is only ever set here, never cleared, and only when Approximates with 6
			// reports that the old value does not match the new one.
			if (!dataArray[index].Approximates(value, 6))
				this.changed[index] = true;

			this.dataArray[index] = value;
		}

		public bool IsAnyValueChanged()
		{
			return changed != null && changed.Any(b => b);
		}

		public bool IsAnyValueChanged(int index, int count)
		{
			return changed != null && this.changed.Skip(index).Take(count).Any(b => b);
		}

		public bool IsValueChanged(int index)
		{
			return changed != null && changed[index];
		}

		public object Clone()
		{
			// Both arrays are copied, so the clone's values and change flags are independent of
			// the original.
			DataStorage clone = new DataStorage(size);
			if (this.dataArray != null)
			{
				clone.dataArray = new double[size];
				clone.changed = new bool[size];
				Array.Copy(dataArray, clone.dataArray, size);
				Array.Copy(changed, clone.changed, size);
			}
			return clone;
		}

		public bool Equals(DataStorage other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			// Only size and values are compared; change flags do not affect equality.
			if ((this.dataArray == null && other.dataArray != null) || (this.dataArray != null && other.dataArray == null))
				return false;
			if (this.dataArray == null && other.dataArray == null)
				return size == other.size;	// Both have no values. Then they are equal.
			// Both have values and then compare.
			return size == other.size && dataArray.SequenceEqual(other.dataArray);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			if (obj.GetType() != typeof(DataStorage))
				return false;
			return Equals((DataStorage) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (size*397) ^ (this.dataArray != null ? this.dataArray.Aggregate(17, (h, d) => h * 31 + d.GetHashCode()) : 0);
			}
		}

		public void ResetAllChanged(bool valueChanged)
		{
			if (changed != null)
			{
				// A new array clears every flag; passing true then sets them all.
				changed = new bool[size];
				if (valueChanged)
				{
					for (int i = 0; i < size; i++)
						changed[i] = true;
				}
			}
		}

		public void ResetChanged(int index, bool valueChanged)
		{
			if (changed != null) changed[index] = valueChanged;
		}

		public void ResetChanged(int index, int count, bool valueChanged)
		{
			if (changed == null) return;
			for (int i = index; i < index + count; i++)
				changed[i] = valueChanged;
		}

		public double[] GetArray(int index, int count)
		{
			// Example: size 4, index 2, count 3 needs elements 2 to 4, and 4 >= 4 throws.
			if (index + count - 1 >= this.size)
				throw new ArgumentOutOfRangeException("The specified sub array is outside this storage.");
			double[] subArray = new double[count];
			Array.Copy(dataArray, index, subArray, 0, count);
			return subArray;
		}
	}
}
