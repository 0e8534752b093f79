/*
 * Provides the named variables a context evaluates against. A constant variable holds its value
 * directly, and a bound variable reaches a value through a property path on some object. At
 * construction, a bound variable splits its path into a chain: the first segment, with an optional
 * [n] or [0xN] index, stays on this instance, and the rest becomes a child bound variable. Reads
 * and writes walk the chain by lending each child the object found one level up, trying properties
 * before fields. Enum results from both kinds come back as Int64.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Torronix.ApciPlus.Architecture.Conditions
{
    /// <summary>
    /// Base for all context variables. Name is the key a Context stores the variable under, and
    /// Type is fixed at construction.
    /// </summary>
    internal abstract class ContextVariable : IContextVariable
    {
        protected string name;
        protected Type type;

        public abstract object Value
        {
            get;
            set;
        }
        
        #region Constructors
        protected ContextVariable(string name, Type type)
        {
            this.name = name;
            this.type = type;
        }
        #endregion
        
        #region Properties
        public string Name
        {
            get { return name; }
        }

        public Type Type
        {
            get { return type; }
        }
        #endregion
    }

    internal sealed class ConstantContextVariable : ContextVariable
    {
        private object value;

        #region Constructors
        /// <summary>
        /// The type is taken from the initial value, so the value must not be null because GetType
        /// is called on it. Later assignments through Value do not update Type.
        /// </summary>
        public ConstantContextVariable(string name, object value) : base(name, value.GetType())
        {
            this.value = value;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setter stores any value as given. The getter turns enum values into Int64, so an
        /// enum member whose underlying value is 3 reads as 3L.
        /// </summary>
        public override object Value
        {
            get
            {
                // Enum values are returned as Int64.
                if (value != null && value.GetType().GetTypeInfo().IsEnum)
                    return Convert.ToInt64(value);

                return value;
            }
            set { this.value = value; }
        }
        #endregion
    }

    internal sealed class BoundContextVariable : ContextVariable
    {
        /// <summary>
        /// property holds the first path segment, without its index once that is parsed. index is
        /// the parsed subscript, context is the object read from, and child handles the rest of the
        /// path.
        /// </summary>
        private string property;
        private int? index;
        private object context;
        private BoundContextVariable child;
        
        #region Constructors
        /// <summary>
        /// type is stored but not used to resolve the path; lookups use the runtime type of
        /// context. context may be null when a parent bound variable will supply the object later.
        /// </summary>
        public BoundContextVariable(string name, Type type, string property, object context) : base(name, type)
        {
            this.property = property;
            this.context = context;
            BuildPropertyHierarchy();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Example: "Items[0x1F].Name" splits at the first dot into child "Name" and property
        /// "Items[0x1F]". The '[' is at position 5 and ']' at 10, so len is 5 and the text after
        /// "0x" is "1F". index becomes 31 and property becomes "Items". For "Items[3]", the decimal
        /// branch parses "3" instead.
        /// </summary>
        private void BuildPropertyHierarchy()
        {
            int ind = property.IndexOf('.');

            // Support dotted notation in property name expression
            if (ind != -1)
            {
                // The child gets no type and no object. This instance supplies its context on each
                // read or write and clears it afterward.
                child = new BoundContextVariable("",null,property.Substring(ind + 1), null);
                property = property.Substring(0, ind);
            }
            else
            {
                child = null;
            }

            // See if we have an index on the property
            ind = property.IndexOf('[');
            if (ind != -1)
            {
                int len = property.IndexOf(']') - ind;
                // len > 1 requires at least one character between the brackets. It also rules out
                // a missing ']', which makes len negative. If the subscript does not parse, index
                // stays null and property keeps its brackets. Reflection then finds no member of
                // that name, and reads give null.
                if (len > 1)
                {
                    bool ok = false;
                    int idx = 0;

                    if (property.Substring(ind+1).StartsWith("0x"))
                        ok = Int32.TryParse(property.Substring(ind + 3, len - 3), NumberStyles.HexNumber, null, out idx);
                    else
                        ok = Int32.TryParse(property.Substring(ind + 1, len - 1), out idx);

                    // Make sure it's a valid number
                    if (ok)
                    {
                        index = idx;
                        property = property.Substring(0, ind);
                    }
                }
            }
            else
            {
                index = null;
            }
        }
        #endregion
        
        #region Properties
        public string Property
        {
            get { return property; }
        }

        public override object Value
        {
            get
            {
                // Reads this segment from context. If a child exists and the read gave a non-null
                // object, it lends that object to the child and returns the child's result. A null
                // anywhere along the path makes the whole read null.
                object value = null;

                // Property value retrieval
                if (index != null)
                {
                    //Index property, as an array or an indexer
                    value = GetPropertyValue(context, property, new object[] { index.Value });
                }
                else
                {
                    // Standard property, just return the value
                    value = GetPropertyValue(context, property, null);
                }

                // If property evaluated ok, and we have a child evaluated, do it now
                if (value != null && child != null)
                {
                    child.context = value;
                    value = child.Value;
                    // Clearing the borrowed object means the child holds no reference to it
                    // between reads.
                    child.context = null;
                }

                // Enums come back as Int64 here too, so a bound enum reads the same way as a
                // constant one.
                if ((value != null) && (value.GetType().GetTypeInfo().IsEnum))
                    return Convert.ToInt64(value);

                // Return the value
                return value;
            }
            set
            {
                // With a child, this segment is only read to find the object the child writes
                // into. With no child, the last segment is written on context itself. If an
                // intermediate object is null, the write is skipped without notice.
                object childContext = null;

                // Do we have a child variable to recurse through?
                if (child != null)
                {
                    // Property value retrieval
                    if (index != null)
                    {
                        //Index property, as an array or an indexer
                        childContext = GetPropertyValue(context, property, new object[] { index.Value });
                    }
                    else
                    {
                        // Standard property, just return the value
                        childContext = GetPropertyValue(context, property, null);
                    }

                    if (childContext != null)
                    {
                        // Recurse set
                        child.context = childContext;
                        child.Value = value;
                        child.context = null;
                    }
                }
                else 
                {
                    if (index != null)
                    {
                        //Index property, as an array or an indexer
                        SetPropertyValue(context, property, new object[] { index.Value }, value);
                    }
                    else
                    {
                        // Standard property, just set the value
                        SetPropertyValue(context, property, null, value);
                    }
                }
            }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Returns the value of a property or field on an object, specifying an array of parameters to pass to the 
        /// property (for indexer access).
        /// </summary>
        /// <param name="obj">Object whose property to retrieve.</param>
        /// <param name="prop">Name of the property value to retrieve.</param>
        /// <param name="index">Array of indexer values to pass to the property.</param>
        /// <returns>Value of the property, or null if it could not be retrieved.</returns>
        private static object GetPropertyValue(object obj, string prop, object[] index)
        {
            // Returns null for a null object or name and for any reflection or conversion error. A
            // public property found by GetRuntimeProperty is tried first, with indexer arguments
            // converted to the getter's parameter types. For a property named Item on a list with
            // index 2, the int 2 is passed to the list's indexer. Otherwise a field of that name
            // is read, whether public or not, instance or static. For an array field with an
            // index, the element at index[0] is returned.
            object value = null;

            if ((obj == null) || (prop == null))
                return null;

            try
            {
                PropertyInfo pi = obj.GetType().GetRuntimeProperty(prop);

                if (pi != null)
                {
                    // Convert indexer params to the right type
                    if (index != null && !pi.PropertyType.IsArray)
                        for (int i = 0; i < index.Length; i++)
                            index[i] = Convert.ChangeType(index[i], pi.GetMethod.GetParameters()[i].ParameterType);

                    if (pi.PropertyType.IsArray && (index != null))
                        value = ((Array)pi.GetValue(obj, null)).GetValue((int)index[0]);
                    else
                        value = pi.GetValue(obj, index);
                }
                else
                {
                    FieldInfo fi = obj.GetType().GetField(prop, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

                    if (fi != null)
                        if (fi.FieldType.IsArray && (index != null))
                            value = ((Array)fi.GetValue(obj)).GetValue((int)index[0]);
                        else
                            value = fi.GetValue(obj);
                }
            }
            catch (Exception)
            {
                // Ignore any reflection errors..
                value = null;
            }

            return value;
        }


        /// <summary>
        /// Mirrors GetPropertyValue for writes and ignores any failure. A property receives the
        /// value converted to its type, so writing the int 5 to a double property
        /// stores 5.0. A field receives the value unconverted, so a mismatched type makes SetValue
        /// throw and the write is dropped.
        /// </summary>
        private static void SetPropertyValue(object obj, string prop, object[] index, object value)
        {
            if ((obj == null) || (prop == null))
                return;

            try
            {
                PropertyInfo pi = obj.GetType().GetRuntimeProperty(prop);

                if (pi != null)
                {
                    // Convert indexer params to the right type
                    if (index != null && !pi.PropertyType.IsArray)
                        for (int i = 0; i < index.Length; i++)
                            index[i] = Convert.ChangeType(index[i], pi.GetMethod.GetParameters()[i].ParameterType);

                    // The conversion happens before the write. A value that cannot be converted,
                    // or null for a non-nullable value-type property, therefore aborts the write
                    // through the catch.
                    object val = ConvertValue(value, (pi.PropertyType.IsArray && (index != null)) ? pi.PropertyType.GetElementType() : pi.PropertyType);

                    if (pi.PropertyType.IsArray && (index != null))
                        ((Array)pi.GetValue(obj, null)).SetValue (val, (int)index[0]);
                    else
                        pi.SetValue(obj, val, index);
                }
                else
                {
                    FieldInfo fi = obj.GetType().GetField(prop, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

                    if (fi != null)
                        if (fi.FieldType.IsArray && (index != null))
                            ((Array)fi.GetValue(obj)).SetValue(value,(int)index[0]);
                        else
                            fi.SetValue(obj, value);
                }
            }
            catch (Exception)
            {
                // Ignore any reflection errors..
            }
        }

        private static object ConvertValue(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;

            if (value == null && target != type)
                return null;

            if (value != null && target.GetTypeInfo().IsEnum)
                return Enum.ToObject(target, value);

            return Convert.ChangeType(value, target);
        }

        #endregion
    }
}
