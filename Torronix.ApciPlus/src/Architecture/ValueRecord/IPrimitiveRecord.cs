using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Providing a value representing a primitive type, such as a boolean, enum, scalar or string.
    /// All implementing class shall implement ICloneable and from ICloneable the clone() method 
    /// with a Deep copy to fulfill bulkdata.CurrentValues requirements.
    /// </summary>
    public interface IPrimitiveRecord : IValueRecord
    {
        /// <summary>
        /// Gets data type for a primitive value. 
        /// </summary>
        PrimitiveDataType PrimitiveDataType { get;}

        /// <summary>
        /// Gets the PrimitiveRecordType
        /// </summary>
        PrimitiveRecordType PrimitiveRecordType { get; }

        /// <summary>
        /// Indicates whether this record is an enum.
        /// </summary>
        bool IsEnum { get; }
 
        /// <summary>
        /// Indicates whether this record is scalar.
        /// </summary>
        bool IsScalar { get; }

        /// <summary>
        /// Indicates whether this record is a string.
        /// </summary>
        bool IsString { get; }     

        /// <summary>
        /// Indicates whether this record is a boolean.
        /// </summary>
        bool IsBool { get; }

        /// <summary>
        /// Indicates whether this record is a datetime.
        /// </summary>
        bool IsDateTime { get; }

        /// <summary>
        /// Checks validity of an input value.
        /// </summary>
        /// <param name="value">Value to validate.</param>
        /// <param name="validationResult">Error if invalid.</param>
        /// <returns>True if value is valid.</returns>
        bool IsValid(PrimitiveValue value, out ValidationResult validationResult);
    
        /// <summary>
        /// Checks validity of an input value in a context.
        /// </summary>
        /// <param name="value">Value to validate.</param>
        /// <param name="context">Context</param>
        /// <param name="validationResult">Error if invalid.</param>
        /// <returns>True if value is valid</returns>        
        bool IsValid(PrimitiveValue value, IParameterContext context, out ValidationResult validationResult);

        /// <summary>
        /// The Value of the PrimitiveRecord.
        /// </summary>
        PrimitiveValue Value { get; set; }        
    }

    //This interface shall not be exposed outside the database layer  to avoid inconsistent modifications
    internal interface IPrimitiveRecordBuilder : IValueRecordBuilder
    {
        /// <summary>
        /// Gets or sets the data type of the primitive value record.
        /// </summary>
        PrimitiveDataType DataType { get; set; }
    }

}
