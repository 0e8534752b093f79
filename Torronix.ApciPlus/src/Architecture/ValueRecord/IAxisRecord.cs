using System.Collections.Generic;


namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Identifies a parameter with Record Content set to Axis. Represent a data collection of X, Y or Z axis varies with
    /// content axis as first primitive record and axis type as second primitive record
    /// </summary>
    public interface IAxisRecord : IValueRecord ,
                                   IEnumerable<IScalarRecord>
    {
        /// <summary>
        /// Gets type of element 
        /// </summary>
        IScalarRecord ElementType { get; }

        /// <summary>
        /// Gets size of the record.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Gets the Value corresponding to the given index value for the record. 
        /// </summary>
        /// <param name="index">The index of the Value</param>
        /// <returns></returns>
        IScalarRecord this[int index] { get; }

        /// <summary>
        /// Gets the Element corresponding the given index value with specified depth for the record. 
        /// </summary>
        /// <param name="index">The index of the Element</param>
        /// <returns></returns>
        IScalarRecord Element(int index);

        /// <summary>
        /// Gets a native primitive array representation of this value, ignores axis type
        /// </summary>
        PrimitiveArray AsPrimitiveArray { get; }

        /// <summary>
        /// Gets the type of the axis: X, Y or Z primitive record.
        /// </summary>
        AxisType Axis { get; }
    }
}
