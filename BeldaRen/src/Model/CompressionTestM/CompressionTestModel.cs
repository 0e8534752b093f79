/*
 * Shapes a compression test result: the outer model carries a RoutineOutput with a status byte,
 * ids and times, and the CylinderN types hold readings. Cylinder1 to Cylinder6 each pair a double
 * Value with Unit and UnitGlobalDataRef strings, while Cylinder12, Cylinder22, Cylinder32 and
 * Cylinder42 carry only an int Value.
 */
using System;

namespace BeldaRen.Model.CompressionTestM
{
    public class CompressionTestModel
    {
        public RoutineOutput RoutineOutput { get; set; }
        public int StatusByte { get; set; }
        public string Identifier { get; set; }
        public string CorrelationId { get; set; }
        /// <summary>
        /// Unset times read as DateTime.MinValue.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public DateTime ExecutionTime { get; set; }
    }


    /// <summary>
    /// Each cylinder has its own class, so readings for different cylinders cannot share one
    /// variable type, and generic handling must deal with each class separately.
    /// </summary>
    public class Cylinder1
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class Cylinder2
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class Cylinder3
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class Cylinder4
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class Cylinder5
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class Cylinder6
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }





    public class Cylinder12
    {
        public int Value { get; set; }
    }

    public class Cylinder22
    {
        public int Value { get; set; }
    }

    public class Cylinder32
    {
        public int Value { get; set; }
    }

    public class Cylinder42
    {
        public int Value { get; set; }
    }
}
