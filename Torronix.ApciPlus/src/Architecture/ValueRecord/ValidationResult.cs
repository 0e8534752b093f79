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

        /// <summary>
        /// Other names of OK: the value is valid.
        /// </summary>
        Ok = OK,
        Valid = OK,
        None = OK,
        NoValidation = OK,

        /// <summary>
        /// Other names of NullReference: the value is missing.
        /// </summary>
        ValueIsNull = NullReference,
        ValueMissing = NullReference,

        /// <summary>
        /// Other names of MinValueExceeded: the value is below the allowed minimum.
        /// </summary>
        LessThanMin = MinValueExceeded,
        ToSmallValue = MinValueExceeded,
        NewValueIsLessThanMin = MinValueExceeded,

        /// <summary>
        /// Other names of MaxValueExceeded: the value is above the allowed maximum.
        /// </summary>
        GreaterThanMax = MaxValueExceeded,
        ToBigValue = MaxValueExceeded,
        NewValueIsGreaterThanMax = MaxValueExceeded,

        /// <summary>
        /// Other name of Overflow: the value does not fit the data type.
        /// </summary>
        ExceedsDataTypeLimit = Overflow,

        /// <summary>
        /// Other name of InvalidFormat: the value could not be converted from its text.
        /// </summary>
        StringConversionError = InvalidFormat,

        /// <summary>
        /// Other names of IllegalEnumValue: the value or identifier is not one of the enum's.
        /// </summary>
        IllegalScalarValue = IllegalEnumValue,
        IllegalIdentifierValue = IllegalEnumValue,

        /// <summary>
        /// Other name of NotInContext: the parameter is not part of the context.
        /// </summary>
        TargetParamNotPartOfContext = NotInContext,
    }

}
