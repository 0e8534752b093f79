using Torronix.ApciPlus.Architecture.Entities;


namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represent a value for a primitive type with metric attributes for Physical representation or presentation.
    /// </summary>
    public interface IScalarRecord : IPrimitiveRecord
    {
        /// <summary>
        /// Gets compuMethod for the scalar record.
        /// </summary>
        ICompuMethod CompuMethod { get; }

        /// <summary>
        /// Gets unit for the scalar record.
        /// </summary>
        IUnit Unit { get; }

        /// <summary>
        /// Get the Internal static minimum value of the scalar record.
        /// </summary>
        PrimitiveValue MinValue { get; }

        /// <summary>
        /// Get the Internal static maximum value of the scalar record.
        /// </summary>
        PrimitiveValue MaxValue { get; }

        /// <summary>
        /// Gets current maximum physical value for the scalar record.
        /// </summary>
        /// <param name="context">parameter context</param>
        /// <returns> PrimitiveValue which is the current Max value</returns>
        PrimitiveValue CurrentMaxValue(IParameterContext context);

        /// <summary>
        /// Gets current minimum physical value for the scalar record.
        /// </summary>
        /// <param name="context">parameter context</param>
        /// <returns> PrimitiveValue which is the current Min value</returns>
        PrimitiveValue CurrentMinValue(IParameterContext context);

        /// <summary>
        /// Checks the current value against the min and max values of this scalar record to check if it is valid.
        /// </summary>
        /// <param name="validationResult">the error code if the value is invalid</param>
        /// <returns> true if the value is valid against the min and max values.</returns>
        bool IsCurrentValueValid(out ValidationResult validationResult);
  
        /// <summary>
        /// Gets or sets the Number of decimal places for presentation.
        /// </summary>
        int NumberOfDecimals { get; }
    }

    //This interface shall not be exposed outside the database layer  to avoid inconsistent modifications
    internal interface IScalarRecordBuilder : IPrimitiveRecordBuilder
    {
        /// <summary>
        /// Gets or sets compu method for the scalar record.
        /// </summary>
        ICompuMethod CompuMethod { get; set; }

        /// <summary>
        /// Gets or sets unit for the scalar record.
        /// </summary>
        IUnit Unit { get; set; }

        /// <summary>
        /// Gets or sets MinValue in internal representation.
        /// </summary>
        PrimitiveValue MinValueInternal { get; set; }

        /// <summary>
        /// Gets or sets MaxValue in internal representation.
        /// </summary>
        PrimitiveValue MaxValueInternal { get; set; }

        /// <summary>
        /// Gets or sets the Number of decimal places for presentation.
        /// </summary>
        int NumberOfDecimals { get; set; }
    }

}
