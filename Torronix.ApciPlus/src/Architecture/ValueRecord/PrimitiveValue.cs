/*
 * Wraps one value with its declared Type and a format provider so values of different primitive
 * types can be tested for equality, hashed, ordered and combined arithmetically. Values come in
 * through implicit conversions from primitives and go out through implicit casts that run Convert
 * with the stored provider. Equality converts each side into the other's type and compares text
 * both ways. Ordering and arithmetic cast both sides to Decimal and retry in Double on overflow or
 * parse failure, and arithmetic results are then narrowed by CastDownIfPossible. Bool and DateTime
 * values are refused by every arithmetic operator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Sealed, and its three properties are set only by the constructors, so a value's declared
    /// type stays fixed once created.
    /// </summary>
    [Serializable]
    public sealed class PrimitiveValue : IEquatable<PrimitiveValue>
    {
        private static DoubleLog log = new DoubleLog(typeof(PrimitiveValue));

        /// <summary>
        /// Create a new PrimitiveValue using the CurrentCulture format provider.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        private PrimitiveValue(Type t, object value)
        {
            Type = t;
            Value = value;
            // Keeps the number format of the culture current at creation; Equals and every cast to
            // a primitive parse with it, while ToString() does not.
            FormatProvider = CultureInfo.CurrentCulture.NumberFormat;
        }

        /// <summary>
        /// Create a new PrimitiveValue using the supplied format provider.
        /// For internal use only.
        /// </summary>
        internal PrimitiveValue(Type t, object value, IFormatProvider formatProvider)
        {
            Type = t;
            Value = value;
            // Same as the private constructor but with a caller-chosen provider for the parsing
            // done by Equals and the casts.
            FormatProvider = formatProvider;
        }

        public Type Type { get; private set; }

        public object Value { get; private set; }

        public IFormatProvider FormatProvider { get; private set; }

        /// <summary>
        /// Formats with the current culture rather than FormatProvider; Equals and GetHashCode
        /// build on this text, so changing it changes which values count as equal.
        /// </summary>
        public override string ToString()
        {
            // Return a bool value always in lower case:
            if (Value is Boolean)
                return Convert.ToString(Value).ToLower();

            return Convert.ToString(Value);
        }

        public string ToString(IFormatProvider formatProvider)
        {
            return Convert.ToString(Value, formatProvider);
        }

        #region Overrides

        /// <summary>
        /// Two values are equal only when each converts into the other's type and the converted
        /// text matches the original text in both directions. Example: int 2 and string "2" are
        /// equal. Int 2 and double 2.5 are not: 2.5 into int rounds to 2, matching "2", but 2 into
        /// double prints "2", not "2.5", so the second test catches the rounding.
        /// </summary>
        public bool Equals(PrimitiveValue other)
        {
            // In some cases our tests does not rule out a "convert exception"
            // even though the cast by itself would seem to be fine.
            try
            {
                // Both conversions run before the bool shortcut, so a value that cannot enter the
                // other's type, such as "abc" into int or 300 into byte, throws here and the catch
                // returns false; a null other ends the same way.
                object otherVOC = Convert.ChangeType(other.Value, Type, other.FormatProvider);
                object thisVOC = Convert.ChangeType(Value, other.Type, this.FormatProvider);

                // convert any bool-values to to string and make a case-insensitive compare
                if (Type == typeof(Boolean))
                    return this.ToString().Equals((string)other, StringComparison.OrdinalIgnoreCase);
                // With a bool on either side only the text is compared, ignoring case, because
                // ToString() lowers a bool but the string cast gives "True"; bool true and string
                // "TRUE" are equal.
                if (other.Type == typeof(Boolean))
                    return other.ToString().Equals((string)this, StringComparison.OrdinalIgnoreCase);

                // With a culture using '.' for decimals, string "2.0" and double 2 are not equal,
                // because 2 converted to string is "2".
                return this.ToString().Equals(Convert.ToString(otherVOC)) && other.ToString().Equals(Convert.ToString(thisVOC));
            }
            catch (Exception)
            {
                return false;
            }
        }

        // override object.Equals
        public override bool Equals(object obj)
        {
            PrimitiveValue v = obj as PrimitiveValue;
            return v != null && this.Equals(v);
        }

        /// <summary>
        /// Keeps hashes in line with Equals by hashing values that are equal across types alike:
        /// numbers and numeric text hash as their double value, reduced by the remainder on
        /// Int32.MaxValue and truncated to int, while bools and other text hash as lower-case text.
        /// Example: int 2 and string "2" both give 2, int -7 gives -7, and double 2.5 also gives 2,
        /// a collision that is allowed because 2.5 and 2 are unequal.
        /// </summary>
        public override int GetHashCode()
        {
            int hash;
            try
            {
                // If any bool value (and our tests fails to rule out conerions) hash as the string value:
                if (Type == typeof(Boolean))
                    return ((string)this).ToLower().GetHashCode();

                // While "2.0" and "2" are equal in terms of comparison they do not hash to
                // the same value. Treat a string with a numeric value as double instead.
                double d;
                // TryParse uses the current culture but the cast below uses FormatProvider; when
                // only the first accepts the text, the FormatException handler hashes it as
                // lower-case text instead.
                if (Type == typeof(String) && double.TryParse((string)Value, out d))
                {
                    return (int)(((double)this) % Int32.MaxValue);
                }
                else if (IsNumericType)
                {
                    return (int)(((double)this) % Int32.MaxValue);
                }

                //tricky Comparer uses ToString()
                hash = ((string)this).ToLower().GetHashCode();
            }
            // Value can be e.g. 3123.14159265358979 / ULong.MaxValue, which will result in an overflow
            catch (OverflowException)
            {
                return (int)(((double)this) % Int32.MaxValue);
            }
            catch (FormatException)
            {
                return ((string)this).ToLower().GetHashCode();
            }
            // DateTime values and non-numeric text return this lower-case text hash, so a
            // DateTime's hash follows the current culture's date format.
            return hash;
        }

        /// <summary>
        /// True for every Type except string, bool and DateTime, so decimal, float and double count
        /// as well as the integer types, while text holding digits does not.
        /// </summary>
        public bool IsNumericType
        {
            get
            {
                return (this.Type != typeof(String) && this.Type != typeof(Boolean) && this.Type != typeof(DateTime));
            }
        }
        #endregion

        /**** Helper methods to handle operators **********************/
        // dont allow any arguments of difference types for these operations
        #region Compare
        static private bool CompareByType<T>(Func<T, T, bool> op, T v1, T v2)
        {
            // The callers pass PrimitiveValue arguments, so the implicit cast to T runs while the
            // call's arguments are evaluated, inside the operator's try block; that cast raises
            // the OverflowException or FormatException the operators handle.
            return op(v1, v2);
        }
        #endregion
        #region Compute
        /// <summary>
        /// Works like CompareByType; the T result goes back through the implicit conversion to a
        /// PrimitiveValue of type decimal or double.
        /// </summary>
        static private T ComputeByType<T>(Func<T, T, T> op, T v1, T v2)
        {
            return op(v1, v2);
        }
        static private T ComputeByType<T>(Func<T, T> op, T v1)
        {
            return op(v1);
        }

        /// <summary>
        /// Picks the type of an arithmetic result, which arrives as decimal, from the operand
        /// types: a decimal operand keeps decimal, otherwise a float or double gives double, two
        /// text operands keep decimal, and every other case becomes long when negative or ulong
        /// otherwise, rounding halves to even. Example: int 7 / int 2 is 3.5m, giving ulong 4;
        /// string "1.5" + int 1 is 2.5m, giving ulong 2. A result outside long or ulong throws
        /// OverflowException, which the calling operator answers by recomputing in double.
        /// </summary>
        static private PrimitiveValue CastDownIfPossible(PrimitiveValue value, Type t1, Type t2)
        {
            // Every operator rejects bool and DateTime before computing, so these hold for all
            // shown calls; t2 may be null.
            Check.NotNull.Require(log, value, "value");
            Check.NotNull.Require(log, t1, "t1");
            Check.Require(log, t1 != typeof(Boolean), "t1", "bool not allowed");
            Check.Require(log, t2 != typeof(Boolean), "t2", "bool not allowed");
            Check.Require(log, t1 != typeof(DateTime), "t1", "DateTime not allowed");
            Check.Require(log, t2 != typeof(DateTime), "t2", "DateTime not allowed");

            // Decimal is checked first so its precision is kept: decimal 0.1 + double 0.2 gives
            // decimal 0.3.
            if (t1 == typeof(Decimal) || t2 == typeof(Decimal))
                return value;
            else if (t1 == typeof(Single) || t1 == typeof(Double) || t2 == typeof(Single) || t2 == typeof(Double))
            {
                try
                {
                    return (double)value;
                }
                catch (OverflowException)
                {
                    return value;
                }
            }
            else if (t1 == typeof(String) && (t2 == null || t2 == typeof(String)))
                return value;
            else if (value < 0)
                return (long)value;
            else
                return (ulong)value;
        }
        #endregion

        #region Operators
        //== !=
        public static bool operator ==(PrimitiveValue v1, PrimitiveValue v2)
        {
            if (((object)v1) == null && ((object)v2) == null)
                return true;
            if (((object)v1) == null || ((object)v2) == null) // One is null, other is not
                return false;
            // Both are non-null here, so the two-way conversion rule of Equals decides: an int 2
            // value equals a string "2" value.
            return v1.Equals(v2);
        }
        public static bool operator !=(PrimitiveValue v1, PrimitiveValue v2)
        {
            return !(v1 == v2);
        }

        // <
        public static bool operator <(PrimitiveValue v1, PrimitiveValue v2)
        {
            // These == tests use this class's operator, which checks null by reference. A null
            // sorts first: null < x is true, while x < null and null < null are false.
            if (v1 == null && v2 == null)
                return false;
            if (v1 == null || v2 == null)
                return v1 == null;
            if (v1.Type == typeof(Boolean) || v2.Type == typeof(Boolean))
                throw new FormatException("operator '<' not defined for bool");

            // Comparison of date times differs from string comparison and
            // has to be handled first.
            if (v1.Type == typeof(DateTime))
            {
                // The other operand is printed and parsed back with the current culture; if that
                // text is not a date, Convert.ToDateTime throws FormatException out of the
                // operator, since this runs outside the try.
                DateTime value2 = Convert.ToDateTime(v2.ToString());
                return (DateTime)v1 < value2;
            }
            if (v2.Type == typeof(DateTime))
            {
                DateTime value1 = Convert.ToDateTime(v1.ToString());
                return value1 < (DateTime)v2;
            }

            // Try numeric operations on Decimal - high precision but limited value range
            try
            {
                // Casting both sides to Decimal makes text compare by value, so string "9" <
                // string "10" is true. Double 1e30 overflows Decimal and is compared as doubles;
                // non-numeric text fails in both attempts and the second FormatException leaves
                // the operator.
                return CompareByType<Decimal>((o1, o2) => { return (o1 < o2); }, v1, v2);
            }
            catch (OverflowException)
            {
                // If the value is too large for Decimal, try with Double - as doubles can have very large values
                // indicating that a decimal cannot hold the value
                return CompareByType<Double>((o1, o2) => { return (o1 < o2); }, v1, v2);
            }
            // If any failure occurs for Decimal or Double make another attempt on doubles
            catch (FormatException)
            {
                return CompareByType<Double>((o1, o2) => { return (o1 < o2); }, v1, v2);
            }
        }

        // >
        public static bool operator >(PrimitiveValue v1, PrimitiveValue v2)
        {
            // Mirrors operator <: x > null is true, while null > x and null > null are false.
            if (v1 == null && v2 == null)
                return false;
            if (v1 == null || v2 == null)
                return v2 == null;
            if (v1.Type == typeof(Boolean) || v2.Type == typeof(Boolean))
                throw new FormatException("operator '>' not defined for bool");

            // Comparison of date times differs from string comparison and
            // has to be handled first.
            if (v1.Type == typeof(DateTime))
            {
                DateTime value2 = Convert.ToDateTime(v2.ToString());
                return (DateTime)v1 > value2;
            }
            if (v2.Type == typeof(DateTime))
            {
                DateTime value1 = Convert.ToDateTime(v1.ToString());
                return value1 > (DateTime)v2;
            }

            // Try numeric operations on Decimal - high precision but limited value range
            try
            {
                return CompareByType<Decimal>((o1, o2) => { return (o1 > o2); }, v1, v2);
            }
            catch (OverflowException)
            {
                // If the value is too large for Decimal, try with Double - as doubles can have very large values
                // indicating that a decimal cannot hold the value
                return CompareByType<Double>((o1, o2) => { return (o1 > o2); }, v1, v2);
            }
            // If any failure occurs for Decimal or Double make another attempt on doubles
            catch (FormatException)
            {
                return CompareByType<Double>((o1, o2) => { return (o1 > o2); }, v1, v2);
            }
        }

        // <=
        public static bool operator <=(PrimitiveValue v1, PrimitiveValue v2)
        {
            // A null sorts first, as in operator <: null <= x and null <= null are true, while
            // x <= null is false.
            if (v1 == null || v2 == null)
                return v1 == null;
            if (v1.Type == typeof(Boolean) || v2.Type == typeof(Boolean))
                throw new FormatException("operator '<=' not defined for bool");

            // Comparison of date times differs from string comparison and
            // has to be handled first.
            if (v1.Type == typeof(DateTime))
            {
                DateTime value2 = Convert.ToDateTime(v2.ToString());
                return (DateTime)v1 <= value2;
            }
            if (v2.Type == typeof(DateTime))
            {
                DateTime value1 = Convert.ToDateTime(v1.ToString());
                return value1 <= (DateTime)v2;
            }

            // Try numeric operations on Decimal - high precision but limited value range
            try
            {
                return CompareByType<Decimal>((o1, o2) => { return (o1 <= o2); }, v1, v2);
            }
            catch (OverflowException)
            {
                // If the value is too large for Decimal, try with Double - as doubles can have very large values
                // indicating that a decimal cannot hold the value
                return CompareByType<Double>((o1, o2) => { return (o1 <= o2); }, v1, v2);
            }
            // If any failure occurs for Decimal or Double make another attempt on doubles
            catch (FormatException)
            {
                return CompareByType<Double>((o1, o2) => { return (o1 <= o2); }, v1, v2);
            }
        }

        // >=
        public static bool operator >=(PrimitiveValue v1, PrimitiveValue v2)
        {
            // Mirrors operator <=: x >= null and null >= null are true, while null >= x is
            // false.
            if (v1 == null || v2 == null)
                return v2 == null;
            if (v1.Type == typeof(Boolean) || v2.Type == typeof(Boolean))
                throw new FormatException("operator '>=' not defined for bool");

            // Comparison of date times differs from string comparison and
            // has to be handled first.
            if (v1.Type == typeof(DateTime))
            {
                DateTime value2 = Convert.ToDateTime(v2.ToString());
                return (DateTime)v1 >= value2;
            }
            if (v2.Type == typeof(DateTime))
            {
                DateTime value1 = Convert.ToDateTime(v1.ToString());
                return value1 >= (DateTime)v2;
            }

            // Try numeric operations on Decimal - high precision but limited value range
            try
            {
                return CompareByType<Decimal>((o1, o2) => { return (o1 >= o2); }, v1, v2);
            }
            catch (OverflowException)
            {
                // If the value is too large for Decimal, try with Double - as doubles can have very large values
                // indicating that a decimal cannot hold the value
                return CompareByType<Double>((o1, o2) => { return (o1 >= o2); }, v1, v2);
            }
            // If any failure occurs for Decimal or Double make another attempt on doubles
            catch (FormatException)
            {
                return CompareByType<Double>((o1, o2) => { return (o1 >= o2); }, v1, v2);
            }
        }

        // +
        public static PrimitiveValue operator +(PrimitiveValue v1, PrimitiveValue v2)
        {
            // Addition is numeric only: text is parsed, not joined, so string "2" + string "3"
            // gives decimal 5.
            if (v1 == null || v2 == null)
                throw new NullReferenceException("operator '+' not defined for null values");
            if (v1.Type == typeof(Boolean) || v2.Type == typeof(Boolean))
                throw new FormatException("operator '+' not defined for bool");
            if (v1.Type == typeof(DateTime) || v2.Type == typeof(DateTime))
                throw new FormatException("operator '+' not defined for DateTime");

            // Try numeric operations on Decimal - high precision but limited value range
            try
            {
                // An OverflowException from the Decimal sum or from CastDownIfPossible's narrowing
                // leads to the Double recomputation, whose result stays double.
                return CastDownIfPossible(ComputeByType<Decimal>((o1, o2) => { return (o1 + o2); }, v1, v2), v1.Type, v2.Type);
            }
            catch (OverflowException)
            {
                // If the value is too large for Decimal, try with Double - as doubles can have very large values
                // indicating that a decimal cannot hold the value
                return ComputeByType<Double>((o1, o2) => { return (o1 + o2); }, v1, v2);
            }
            // If any failure occurs for Decimal or Double make another attempt on doubles
            catch (FormatException)
            {
                return ComputeByType<Double>((o1, o2) => { return (o1 + o2); }, v1, v2);
            }
        }

        // - (unary)
        public static PrimitiveValue operator -(PrimitiveValue v1)
        {
            if (v1 == null)
                throw new NullReferenceException("operator '-' not defined for null values");
            if (v1.Type == typeof(Boolean))
                throw new FormatException("operator '-' not defined for bool");
            if (v1.Type == typeof(DateTime))
                throw new FormatException("operator '-' not defined for DateTime");

            try
            {
                // The operand's type serves as both t1 and t2, so int 5 gives long -5, int -5
                // gives ulong 5, and string "5" stays decimal -5.
                return CastDownIfPossible(ComputeByType<Decimal>((o1) => { return -o1; }, v1), v1.Type, v1.Type);
            }
            catch (OverflowException)
            {
                return ComputeByType<Double>((o1) => { return -o1; }, v1);
            }
            catch (FormatException)
            {
                return ComputeByType<Double>((o1) => { return -o1; }, v1);
            }
        }

        // - (binary)
        public static PrimitiveValue operator -(PrimitiveValue v1, PrimitiveValue v2)
        {
            if (v1 == null || v2 == null)
                throw new NullReferenceException("operator '-' not defined for null values");
            if (v1.Type == typeof(Boolean) || v2.Type == typeof(Boolean))
                throw new FormatException("operator '-' not defined for bool");
            if (v1.Type == typeof(DateTime) || v2.Type == typeof(DateTime))
                throw new FormatException("operator '-' not defined for DateTime");

            try
            {
                // A negative integer result becomes long, so ulong 2 - ulong 5 gives long -3
                // rather than wrapping.
                return CastDownIfPossible(ComputeByType<Decimal>((o1, o2) => { return o1 - o2; }, v1, v2), v1.Type, v2.Type);
            }
            catch (OverflowException)
            {
                return ComputeByType<Double>((o1, o2) => { return o1 - o2; }, v1, v2);
            }
            catch (FormatException)
            {
                return ComputeByType<Double>((o1, o2) => { return o1 - o2; }, v1, v2);
            }
        }

        // *
        public static PrimitiveValue operator *(PrimitiveValue v1, PrimitiveValue v2)
        {
            if (v1 == null || v2 == null)
                throw new NullReferenceException("operator '*' not defined for null values");
            if (v1.Type == typeof(Boolean) || v2.Type == typeof(Boolean))
                throw new FormatException("operator '*' not defined for bool");
            if (v1.Type == typeof(DateTime) || v2.Type == typeof(DateTime))
                throw new FormatException("operator '*' not defined for DateTime");

            try
            {
                // Products beyond Decimal's range of about 7.9e28 overflow and are redone in
                // Double, so long.MaxValue * long.MaxValue ends as a double.
                return CastDownIfPossible(ComputeByType<Decimal>((o1, o2) => { return o1 * o2; }, v1, v2), v1.Type, v2.Type);
            }
            catch (OverflowException)
            {
                return ComputeByType<Double>((o1, o2) => { return o1 * o2; }, v1, v2);
            }
            catch (FormatException)
            {
                return ComputeByType<Double>((o1, o2) => { return o1 * o2; }, v1, v2);
            }
        }

        // /
        public static PrimitiveValue operator /(PrimitiveValue v1, PrimitiveValue v2)
        {
            if (v1 == null || v2 == null)
                throw new NullReferenceException("operator '/' not defined for null values");
            if (v1.Type == typeof(Boolean) || v2.Type == typeof(Boolean))
                throw new FormatException("operator '/' not defined for bool");
            if (v1.Type == typeof(DateTime) || v2.Type == typeof(DateTime))
                throw new FormatException("operator '/' not defined for DateTime");

            try
            {
                // Decimal division by zero throws DivideByZeroException, which neither handler
                // catches, so int 1 / int 0 reaches the caller. Int 1 / int 3 is 0.333...m and
                // narrows to ulong 0.
                return CastDownIfPossible(ComputeByType<Decimal>((o1, o2) => { return o1 / o2; }, v1, v2), v1.Type, v2.Type);
            }
            catch (OverflowException)
            {
                return ComputeByType<Double>((o1, o2) => { return o1 / o2; }, v1, v2);
            }
            catch (FormatException)
            {
                return ComputeByType<Double>((o1, o2) => { return o1 / o2; }, v1, v2);
            }
        }

        #endregion

        #region Cast to primitive .NET types
        // no loss of information
        public static implicit operator sbyte(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            // Each cast runs Convert with this value's FormatProvider: text is parsed with it,
            // fractions round half to even (double 2.5 gives 2, 3.5 gives 4), and out-of-range
            // values throw OverflowException, such as int 300 to sbyte, even though the casts are
            // implicit.
            return Convert.ToSByte(value.Value, value.FormatProvider);
        }
        // no loss of information
        public static implicit operator short(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            return Convert.ToInt16(value.Value, value.FormatProvider);
        }
        // no loss of information
        public static implicit operator int(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            return Convert.ToInt32(value.Value, value.FormatProvider);
        }
        // no loss of information DANGER: ulong => long
        public static implicit operator long(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            // A ulong above long.MaxValue throws OverflowException here rather than wrapping to a
            // negative number.
            return Convert.ToInt64(value.Value, value.FormatProvider);
        }
        // no loss of information
        public static implicit operator byte(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            return Convert.ToByte(value.Value, value.FormatProvider);
        }
        // no loss of information
        public static implicit operator ushort(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            return Convert.ToUInt16(value.Value, value.FormatProvider);
        }
        // no loss of information
        public static implicit operator uint(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            return Convert.ToUInt32(value.Value, value.FormatProvider);
        }
        // no loss of information but too large values for ulong will cause exception
        public static implicit operator ulong(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            return Convert.ToUInt64(value.Value, value.FormatProvider);
        }
        // no loss of information as long as stringconvert does not fail
        public static implicit operator string(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            // Uses the current culture, not FormatProvider, and gives bool as "True" or "False",
            // which is why Equals ignores case and GetHashCode lowers this text.
            return Convert.ToString(value.Value);
        }
        // on conversion to float loss of precision
        public static implicit operator float(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            return Convert.ToSingle(value.Value, value.FormatProvider);
        }
        // on conversion to double loss of precision when Value really was of type float
        public static implicit operator double(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            return Convert.ToDouble(value.Value, value.FormatProvider);
        }
        public static implicit operator decimal(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            // The operators try this cast first; a double beyond Decimal's range, or NaN, throws
            // OverflowException here.
            return Convert.ToDecimal(value.Value, value.FormatProvider);
        }
        public static implicit operator bool(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            // Text must read "true" or "false" in any letter case; numbers give true when
            // non-zero.
            return Convert.ToBoolean(value.Value, value.FormatProvider);
        }
        public static implicit operator DateTime(PrimitiveValue value)
        {
            if (value == null)
                throw new NullReferenceException("Null value not allowed!");
            // Parses with the current culture, not FormatProvider, as the comparison operators do;
            // numeric values throw InvalidCastException.
            return Convert.ToDateTime(value.Value);
        }
        #endregion

        #region Cast from primitive .NET types

        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(sbyte value)
        {
            // Each conversion records the static type chosen by overload resolution, so a literal
            // 2 becomes int and 2L becomes long; that type drives the narrowing in
            // CastDownIfPossible.
            return new PrimitiveValue(typeof(sbyte), value);
        }

        // user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(short value)
        {
            return new PrimitiveValue(typeof(short), value);
        }

        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(int value)
        {
            return new PrimitiveValue(typeof(int), value);
        }

        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(long value)
        {
            return new PrimitiveValue(typeof(long), value);
        }

        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(byte value)
        {
            return new PrimitiveValue(typeof(byte), value);
        }

        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(ushort value)
        {
            return new PrimitiveValue(typeof(ushort), value);
        }

        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(uint value)
        {
            return new PrimitiveValue(typeof(uint), value);
        }
        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(ulong value)
        {
            return new PrimitiveValue(typeof(ulong), value);
        }

        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(string value)
        {
            // Text is stored unparsed and read as a number only when a cast or operator needs one.
            return new PrimitiveValue(typeof(string), value);
        }

        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(float value)
        {
            return new PrimitiveValue(typeof(float), value);
        }
        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(double value)
        {
            return new PrimitiveValue(typeof(double), value);
        }
        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(decimal value)
        {
            return new PrimitiveValue(typeof(decimal), value);
        }
        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(bool value)
        {
            // Bool values take part in equality, hashing and casts only; every ordering and
            // arithmetic operator throws FormatException for them.
            return new PrimitiveValue(typeof(bool), value);
        }
        // implicit user-defined conversions from primitive types
        public static implicit operator PrimitiveValue(DateTime value)
        {
            // DateTime values can be ordered against text that parses as a date, but every
            // arithmetic operator rejects them.
            return new PrimitiveValue(typeof(DateTime), value);
        }

        #endregion
    }
}
