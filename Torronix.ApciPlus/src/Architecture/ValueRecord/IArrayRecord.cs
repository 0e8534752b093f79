using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Identifies a parameter with Record Content set to Array.Represent a data collection of elements of identical type with at least one element
    /// </summary>
    public interface IArrayRecord : IValueRecord, System.IEquatable<IValueRecord>, IEnumerable<IValueRecord>
    {
        /// <summary>
        /// Gets element type.
        /// </summary>
        IValueRecord ElementType { get; }       
        
        /// <summary>
        /// Gets size of the array.
        /// </summary>
        int Size { get;}
        /// <summary>
        /// Gets the Value corresponding to the given index value for the array.
        /// </summary>
        /// <param name="index">The index of the Value</param>
        /// <returns>Indexed Value converted to a Value type.</returns>
        IValueRecord this[int index] { get; }

        /// <summary>
        /// Gets the element at the specified index in the array.
        /// </summary>
        /// <param name="index">The index of the element to return.</param>
        /// <returns>Indexed Element from the array.</returns>
        IValueRecord Element(int index);

        /// <summary>
        /// Gets a native primitive array representation of this value
        /// </summary>
        PrimitiveArray AsPrimitiveArray { get; }

        /// <summary>
        /// Gets axis parameter code of the array.
        /// </summary>
        string AxisParameterCode { get; }
    }

    //This interface shall not be exposed outside the database layer  to avoid inconsistent modifications
    internal interface IArrayRecordBuilder : IValueRecordBuilder
    {
        /// <summary>
        /// Length - should be same as maximum length of the element type record
        /// </summary>
        int Length { get; set; }

        /// <summary>
        /// Axis parameter code
        /// </summary>
        string AxisParameterCode { get; set; }
        
        /// <summary>
        /// Creates a new ScalarRecord and sets it as the ElementType
        /// </summary>
        /// <returns>ScalarRecord</returns>
        IScalarRecordBuilder SetElementTypeToScalar();

        /// <summary>
        /// Creates a new EnumRecord and sets it as the ElementType
        /// </summary>
        /// <returns>EnumRecord</returns>
        IEnumRecordBuilder SetElementTypeToEnum();
        
        /// <summary>
        /// Creates a new StringRecord and sets it as the ElementType
        /// </summary>
        /// <returns>StringRecord</returns>
        IStringRecordBuilder SetElementTypeToString();
        
        /// <summary>
        /// Creates a new BitFieldRecord and sets it as the ElementType
        /// </summary>
        /// <returns>BitFieldRecord</returns>
        IBitFieldRecordBuilder SetElementTypeToBitField();
        
        /// <summary>
        /// Creates a new StructRecord and sets it as the ElementType
        /// </summary>
        /// <returns>StructRecord</returns>
        IStructRecordBuilder SetElementTypeToStruct();
        
        /// <summary>
        /// Creates a new ArrayRecord and sets it as the ElementType
        /// </summary>
        /// <returns>ArrayRecord</returns>
        IArrayRecordBuilder SetElementTypeToArray();
        
        /// <summary>
        /// Creates a new BlobRecord and sets it as the ElementType
        /// </summary>
        /// <returns>BlobRecord</returns>
        IBlobRecordBuilder SetElementTypeToBlob();
        
        /// <summary>
        /// Creates a new BooleanRecord and sets it as the ElementType
        /// </summary>
        /// <returns>BooleanRecord</returns>
        IBoolRecordBuilder SetElementTypeToBoolean();
    }
    
}
