/*
 * Declares the shapes of a compression-test routine output. A Value holds entries for six
 * cylinders, a CylinderCompTestResult with its own six cylinder entries, and a
 * MinAllowedPerformance with a number and unit text.
 */
namespace BeldaRen.Model.CompressionTestM
{
    /// <summary>
    /// Cylinder52 and Cylinder62 each carry an integer Value, and Value2 groups six such result
    /// entries.
    /// </summary>
    public class Cylinder52
    {
        public int Value { get; set; }
    }
    public class Cylinder62
    {
        public int Value { get; set; }
    }

    public class Value2
    {
        public Cylinder12 Cylinder1 { get; set; }
        public Cylinder22 Cylinder2 { get; set; }
        public Cylinder32 Cylinder3 { get; set; }
        public Cylinder42 Cylinder4 { get; set; }
        public Cylinder52 Cylinder5 { get; set; }
        public Cylinder62 Cylinder6 { get; set; }
    }

    public class CylinderCompTestResult
    {
        public Value2 Value { get; set; }
    }

    public class MinAllowedPerformance
    {
        /// <summary>
        /// This Value is a double, unlike the int Value of Cylinder52 and Cylinder62.
        /// </summary>
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    /// <summary>
    /// This class shares its name with Value in BitSegmentM but lives in a different namespace, so
    /// code that imports both must qualify one of them.
    /// </summary>
    public class Value
    {
        public Cylinder1 Cylinder1 { get; set; }
        public Cylinder2 Cylinder2 { get; set; }
        public Cylinder3 Cylinder3 { get; set; }
        public Cylinder4 Cylinder4 { get; set; }
        public Cylinder5 Cylinder5 { get; set; }
        public Cylinder6 Cylinder6 { get; set; }
        public CylinderCompTestResult CylinderCompTestResult { get; set; }
        public MinAllowedPerformance MinAllowedPerformance { get; set; }
    }

    public class RoutineOutput
    {
        public Value Value { get; set; }
    }
}
