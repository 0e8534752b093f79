using System.Collections.Generic;


namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// Represents a Matrix dimension record of type mtx:IMatrixDimensionRecord. mtx:IMatrixDimensionRecord is the root of a matrix dimension record.
    /// The type of element record can be either another mtx:MatrixDimensionRecord or the leaf record as mtx:MatrixDimensionLeafRecord. Multiple mtx:MatrixDimensionRecord 
    /// before the leaf represent the dimensions of the array
    /// </summary>
    public interface IMatrixDimensionRecord : IMatrixRecord,  IEnumerable<IMatrixRecord> 
    {
        /// <summary>
        /// Gets MatrixRecord, which is the type of all data element types which could recursively be another matrix dimension record or the leaf record.
        /// </summary>
        IMatrixRecord ElementType { get; }
        /// <summary>
        /// Gets the Element corresponding to given value for a matrix dimension leaf record.
        /// </summary>
        /// <returns>Indexed Element with the given indices.</returns>
        /// <param name="index">The Indices of the Element</param>
        IMatrixRecord this[int index] { get; }

        /// <summary>
        /// Gets the Element corresponding to given value for a matrix dimension leaf record.
        /// </summary>
        /// <returns>Indexed Element in a matrix leaf record.</returns>
        /// <param name="index">The Index of the Element</param>
        IMatrixRecord Element(int index);
      
    }
}
