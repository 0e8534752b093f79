/*
 * Wraps an array of PrimitiveValue elements together with a Type that records which array type it
 * was built from, and converts to and from typed arrays through implicit operators. Converting in,
 * an Array is matched against thirteen element types, each element is cast to PrimitiveValue, and
 * the result is stored with the source array type. For example, int[] {1, 2} becomes a two-element
 * PrimitiveValue[] with Type typeof(int[]). Converting out, each stored element is cast back to
 * the target type. Apart from PrimitiveValue[] input and output, which pass the array through,
 * both directions copy element by element through ConvertAll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    public sealed class PrimitiveArray : IEnumerable<PrimitiveValue>
    {
        /// <summary>
        /// Stores both arguments unchanged. The typed enumerator and the outbound conversions cast
        /// Value to PrimitiveValue[], so passing another array type here makes them throw
        /// InvalidCastException.
        /// </summary>
        public PrimitiveArray(Type t, Array value)
        {
            this.Type = t;
            this.Value = value;
        }

        /// <summary>
        /// Records the source array type, such as typeof(int[]). None of the conversions here read
        /// it, so converting out to a different element type is not blocked by this class.
        /// </summary>
        public Type Type { get; private set; }
        public Array Value { get; private set; }

        public IEnumerator<PrimitiveValue> GetEnumerator()
        {
            // Casts Value to PrimitiveValue[] to get a typed sequence over the stored array
            // without copying it.
            return ((PrimitiveValue[])this.Value).AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates Value directly, so this non-generic path works for whatever Array is
            // stored.
            return this.Value.GetEnumerator();
        }


        public static implicit operator sbyte[](PrimitiveArray v)
        {
            // A null wrapper converts to a null array instead of throwing, and every typed
            // operator below follows the same pattern.
            if (v == null)
                return null;

            // Builds a new array of the same length by applying PrimitiveValue's sbyte cast to
            // each element. The result does not share storage with Value.
            return ConvertAll<PrimitiveValue, sbyte>((PrimitiveValue[])v.Value, p => (sbyte)p);
        }

        public static implicit operator short[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, Int16>((PrimitiveValue[])v.Value, p => (Int16)p);
        }

        public static implicit operator int[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, Int32>((PrimitiveValue[])v.Value, p => (Int32)p);
        }

        public static implicit operator long[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, Int64>((PrimitiveValue[])v.Value, p => (Int64)p);
        }

        public static implicit operator byte[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, byte>((PrimitiveValue[])v.Value, p => (byte)p);
        }

        public static implicit operator ushort[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, UInt16>((PrimitiveValue[])v.Value, p => (UInt16)p);
        }

        public static implicit operator uint[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, UInt32>((PrimitiveValue[])v.Value, p => (UInt32)p);
        }

        public static implicit operator ulong[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, UInt64>((PrimitiveValue[])v.Value, p => (UInt64)p);
        }

        public static implicit operator string[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, string>((PrimitiveValue[])v.Value, p => (string)p);
        }

        public static implicit operator float[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, float>((PrimitiveValue[])v.Value, p => (float)p);
        }

        public static implicit operator double[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, double>((PrimitiveValue[])v.Value, p => (double)p);
        }

        public static implicit operator decimal[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, decimal>((PrimitiveValue[])v.Value, p => (decimal)p);
        }

        public static implicit operator bool[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            return ConvertAll<PrimitiveValue, bool>((PrimitiveValue[])v.Value, p => (bool)p);
        }

        public static implicit operator PrimitiveValue[](PrimitiveArray v)
        {
            if (v == null)
                return null;

            // Returns the stored array itself, not a copy, so writes to the result change this
            // PrimitiveArray.
            return (PrimitiveValue[])v.Value;
        }



        /// <summary>
        /// Picks the branch by the runtime array type. A null argument matches no test and reaches
        /// the ArgumentException, as does an array of any element type not listed.
        /// </summary>
        public static implicit operator PrimitiveArray(Array n)
        {
            // Each branch converts every element to PrimitiveValue and tags the result with the
            // source array type.
            if (n is sbyte[]) return new PrimitiveArray(typeof(sbyte[]), ConvertAll<sbyte, PrimitiveValue>((sbyte[])n, p => (PrimitiveValue)p));
            if (n is Int16[]) return new PrimitiveArray(typeof(Int16[]), ConvertAll<Int16, PrimitiveValue>((Int16[])n, p => (PrimitiveValue)p));
            if (n is Int32[]) return new PrimitiveArray(typeof(Int32[]), ConvertAll<Int32, PrimitiveValue>((Int32[])n, p => (PrimitiveValue)p));
            if (n is Int64[]) return new PrimitiveArray(typeof(Int64[]), ConvertAll<Int64, PrimitiveValue>((Int64[])n, p => (PrimitiveValue)p));
            if (n is byte[]) return new PrimitiveArray(typeof(byte[]), ConvertAll<byte, PrimitiveValue>((byte[])n, p => (PrimitiveValue)p));
            if (n is UInt16[]) return new PrimitiveArray(typeof(UInt16[]), ConvertAll<UInt16, PrimitiveValue>((UInt16[])n, p => (PrimitiveValue)p));
            if (n is UInt32[]) return new PrimitiveArray(typeof(UInt32[]), ConvertAll<UInt32, PrimitiveValue>((UInt32[])n, p => (PrimitiveValue)p));
            if (n is UInt64[]) return new PrimitiveArray(typeof(UInt64[]), ConvertAll<UInt64, PrimitiveValue>((UInt64[])n, p => (PrimitiveValue)p));
            if (n is string[]) return new PrimitiveArray(typeof(string[]), ConvertAll<string, PrimitiveValue>((string[])n, p => (PrimitiveValue)p));
            if (n is float[]) return new PrimitiveArray(typeof(float[]), ConvertAll<float, PrimitiveValue>((float[])n, p => (PrimitiveValue)p));
            if (n is double[]) return new PrimitiveArray(typeof(double[]), ConvertAll<double, PrimitiveValue>((double[])n, p => (PrimitiveValue)p));
            if (n is decimal[]) return new PrimitiveArray(typeof(decimal[]), ConvertAll<decimal, PrimitiveValue>((decimal[])n, p => (PrimitiveValue)p));
            if (n is bool[]) return new PrimitiveArray(typeof(bool[]), ConvertAll<bool, PrimitiveValue>((bool[])n, p => (PrimitiveValue)p));

            // An existing PrimitiveValue[] is wrapped as it is, without copying, and tagged as
            // typeof(PrimitiveValue[]).
            if (n is PrimitiveValue[]) return new PrimitiveArray(typeof(PrimitiveValue[]), (PrimitiveValue[])n);

            throw new ArgumentException("Illegal array conversion!");
        }

        /// <summary>
        /// Shared by both conversion directions. It rejects a null array or converter with
        /// ArgumentNullException, and an empty input gives an empty output array.
        /// </summary>
        private static TOutput[] ConvertAll<TInput, TOutput>(
            TInput[] array,
            Converter<TInput, TOutput> converter)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }

            // The output has exactly the input length and keeps element order, so index i of the
            // result comes from index i of the input.
            TOutput[] newArray = new TOutput[array.Length];
            for (int num = 0; num < array.Length; num++)
            {
                newArray[num] = converter(array[num]);
            }
            return newArray;
        }
    }
}
