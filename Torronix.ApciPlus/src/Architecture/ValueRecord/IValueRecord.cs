using System;


namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents the different record content types 
    /// </summary>
    [Serializable]
    public enum RecordType
    {
        /// <summary>
        /// Primitive Record Content.
        /// </summary>
        Primitive, 

        /// <summary>
        /// Struct Record Content.
        /// </summary>
        Struct, 
        
        /// <summary>
        /// Array Record Content.
        /// </summary>
        Array, 
        
        /// <summary>
        /// BitField Record Content.
        /// </summary>
        BitField, 
        
        /// <summary>
        /// Blob Record Content.
        /// </summary>
        Blob, 

        /// <summary>
        /// MatrixDimension Record Content.
        /// </summary>
        MatrixDimension,

        /// <summary>
        /// MatrixDimensionLeaf Record Content.
        /// </summary>
        MatrixDimensionLeaf,

        /// <summary>
        /// Axis Record Content.
        /// </summary>
        Axis,

        /// <summary>
        /// Other names of Primitive; a scalar record is a primitive record.
        /// </summary>
        PrimitiveRecord = Primitive,
        Scalar = Primitive,

        /// <summary>
        /// Other name of Array.
        /// </summary>
        ArrayRecord = Array,

        /// <summary>
        /// Other name of Axis.
        /// </summary>
        AxisRecord = Axis,
    }
   
    /// <summary>
    /// Record of Data holding actual values of different data record types as defined for an ECU parameter.
    /// Provides common methods for the different ValueRecord / Data record types.
    /// All implementing class shall implement ICloneable and from ICloneable the clone() method 
    /// with a Deep copy to fulfill bulkdata.CurrentValues requirements.
    /// </summary>
    public interface IValueRecord : IEquatable<IValueRecord>
    {
        /// <summary>
        /// Gets record type for the value record.
        /// </summary>
        RecordType RecordType { get; }

        /// <summary>
        /// Gets the IsPrimitive flag which indicates if the value is a primitive.
        /// </summary>
        bool IsPrimitive { get; }

        /// <summary>
        /// Gets the IsStruct flag which indicates if the value is a struct.
        /// </summary>
        bool IsStruct { get; }

        /// <summary>
        /// Gets the IsArray flag which indicates if the value is an array.
        /// </summary>
        bool IsArray { get; }

        /// <summary>
        /// Gets the IsMatrix flag which indicates if the value is an matrix.
        /// </summary>
        bool IsMatrix { get; }

        /// <summary>
        /// Gets the IsAxis flag which indicates if the value is an axis.
        /// </summary>
        bool IsAxis { get; }

        /// <summary>
        /// Gets the IsBitField flag which indicates if the value is a bitfield.
        /// </summary>
        bool IsBitField { get; }

        /// <summary>
        /// Gets the IsBlob flag which indicates if the value is a blob.
        /// </summary>
        bool IsBlob { get; }

        /// <summary>
        /// Gets the HasValue flag which indicates if the value record has been initialized with a value.
        /// </summary>
        bool HasValue { get; }

        /// <summary>
        /// Gets or sets a flag indicating  whether the value has been changed
        /// </summary>
        bool IsValueChanged { get; }
        /// <summary>
        /// Sets the IsValueChanged flag to false 
        /// </summary>
        void ResetValueChanged();
        /// <summary>
        /// Sets the IsValueChanged flag to true
        /// </summary>
        void SetValueChanged();

        /// <summary>
        /// Compares the definitions between this instance and the other value record. 
        /// </summary>
        /// <param name="other">other value record.</param>
        /// <returns>true if the definitions are equal.</returns>
        bool DefinitionEquals(IValueRecord other);

        /// <summary>
        /// Gets DataSize  
        /// </summary>
        int DataSize { get; }
  
       /// <summary>
        /// Creates a deep copy of the ValueRecord
       /// </summary>
        /// <returns>Object containing the copy as an <see cref="Object"/></returns>
        object Clone();
    }

    /// <summary>
    /// Negative support is offered but explicitly not encouraged. If negative support is really needed 
    /// then it must be thoroughly considered and explained carefully.
    /// </summary>
    /// <remarks>For internal use in the valuerecords, unless you are building a builder</remarks>
    internal interface IValueRecordBuilder
    {
        /// <summary>
        /// Record to build. <remarks> Should <b>always</b> leave with a value!</remarks>. 
        /// </summary>
        IValueRecord Record { get; }
    }

}
