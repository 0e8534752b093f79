using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a Matrix dimension record of type mtx:ScalarRecord, The type of element record is the type of the scalar record.
    /// Each element in the leaf array for a parameter is a scalar record type. The leaf record is the last dimension of matrix record.
    /// </summary>
    public interface IMatrixDimensionLeafRecord : IMatrixRecord , IEnumerable<IScalarRecord>
    {
        /// <summary>
        /// Gets ScalarRecord, which is the type of all data element types which could be Enum, Scalar, String, Boolean, DateTime.
        /// </summary>
        IScalarRecord ElementType { get; }
        /// <summary>
        /// Gets the Element corresponding to given value for a matrix dimension leaf record.
        /// </summary>
        /// <returns>Indexed Element with the given indices.</returns>
        /// <param name="index">The Indices of the Element</param>
        IScalarRecord this[int index] { get; }

        /// <summary>
        /// Gets the Element corresponding to given value for a matrix dimension leaf record.
        /// </summary>
        /// <returns>Indexed Element in a matrix leaf record.</returns>
        /// <param name="index">The Index of the Element</param>
        IScalarRecord Element(int index);

        /// <summary>
        /// Gets a native primitive array representation of this value. All depth or dimensions from this level are assumed flattened.
        /// </summary>
        /// <returns>Primitive Array</returns>
        PrimitiveArray AsPrimitiveArray { get; }
    }
}
