using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents the different results of validating a value 
    /// </summary>
    [Serializable]
    public enum ValidationResult
    {
        /// <summary>
        /// The value is OK.
        /// </summary>
        OK, 
 
        /// <summary>
        /// The value's physical value exceeds the allowed min value.
        /// </summary>
        MinValueExceeded, 

        /// <summary>
        /// The value's physical value exceeds the allowed max value.
        /// </summary>
        MaxValueExceeded, 
 
        /// <summary>
        /// The string value exceeds the max allowed length or is shorter than 0 in length.
        /// </summary>
        InvalidStringLength, 
 
        /// <summary>
        /// The enum's value is not defined as a valid enum value.
        /// </summary>
        IllegalEnumValue, 
 
        /// <summary>
        /// A value is missing for the primitive record.
        /// </summary>
        NullReference,

        /// <summary>
        /// The value is overflowing the valid storage size for this primitive
        /// </summary>        
        Overflow,

        /// <summary>
        /// The string value does not match the input validation regex.
        /// </summary>
        InvalidFormat,

        /// <summary>
        /// The input is not a Boolean.
        /// </summary>
        NotABoolean,

        /// <summary>
        /// The value is not allowed in this Context
        /// </summary>
        NotInContext,

        /// <summary>
        /// The value got from the InputValidation method do not match the expression.
        /// </summary>
        InputValidationMismatch,
    }

}
