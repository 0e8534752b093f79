using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    ///  Identifies a parameter with Record Content set to Matrix. Represent a collection of data arrays  possibly as n dimensional array or as one n dimensional array.
    /// Contains at least one matrix dimension array, which recursively contains either another matrix dimension or the matrix leaf array.
    /// </summary>
    public interface IMatrixRecord : IValueRecord, IEnumerable<IValueRecord>
    {
        /// <summary>
        /// Gets axis parameter code of the matrix.
        /// </summary>
        string AxisParameterCode { get; }
      
        /// <summary>
        /// Gets the rank of the array.
        /// </summary>
        int NumberOfDimensions { get; }
      
        /// <summary>
        /// Gets a boolean value indicating if leaf record is reach during traversal. 
        /// </summary>
        bool IsLeaf { get; }
      
        /// <summary>
        /// Gets size of the record.
        /// </summary>
        int Size { get; }

    }
}
