/*
 * Shapes a fan speed test result: the outer model carries status, ids and times, and
 * RoutineOutput.Value holds measured values with unit strings, allowed limits and integer result
 * codes. Value can hold a TestResult that again holds a Value, so the shape nests as deep as the
 * JSON goes. Nothing is initialized, so absent keys leave null references.
 */
using System;

namespace BeldaRen.Model.FanSpeedTest_OBDII
{
    public class FanSpeedTest_OBDII_Model
    {

        public FanSpeedTestRoutineOutput RoutineOutput { get; set; }
        public int StatusByte { get; set; }
        public string Identifier { get; set; }
        public string CorrelationId { get; set; }
        /// <summary>
        /// Both times default to DateTime.MinValue when absent.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public DateTime ExecutionTime { get; set; }
    }

    public class FanSpeedTestRoutineOutput
    {
        /// <summary>
        /// Value is both the class name and the property name here; in member access it resolves to
        /// the property.
        /// </summary>
        public Value Value { get; set; }
    }

    public class SlipResultTest   // Slip_Result
    {
        public int Value { get; set; }
    }

    public class SlipTest      // slip
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    /// <summary>
    /// Holds a nested Value of the same type as its parent, so a result can repeat the full set of
    /// fields.
    /// </summary>
    public class TestResult
    {
        public Value Value { get; set; }
    }

    /// <summary>
    /// Measurement types carry a double Value with Unit and UnitGlobalDataRef strings,
    /// EngineSpeedTest carries an int Value, and the result types carry only an int.
    /// </summary>
    public class Value
    {
        public DisengagementTimeTest DisengagementTimeTest { get; set; }
        public EngagementTimeTest EngagementTimeTest { get; set; }
        public EngineSpeedTest EngineSpeedTest { get; set; }
        public MaxAllowedDisengagementTimeTest MaxAllowedDisengagementTimeTest { get; set; }
        public MaxAllowedEngagementTimeTest MaxAllowedEngagementTimeTest { get; set; }
        public MaximumAllowedSlipTest MaximumAllowedSlipTest { get; set; }
        public SlipTest SlipTest { get; set; }
        public TestResult TestResult { get; set; }
        public DisengagementTimeResultTest DisengagementTimeResultTest { get; set; }
        public EngagementTimeResultTest EngagementTimeResultTest { get; set; }
        public SlipResultTest SlipResultTest { get; set; }

        // The OBD II fan speed test's results, one text per value of the routine's result.
        public string mildew_level { get; set; }
        public string Start_Engine_Speed { get; set; }
        public string End_Engine_Speed { get; set; }
        public string Fan_Gear_Ratio { get; set; }
        public string Start_of_test_coolant_temperature { get; set; }
        public string End_of_test_coolant_temperature { get; set; }
        public string Fan_Speed_1_Hz { get; set; }
        public string Fan_Speed_2_Hz { get; set; }
        public string Target_Clutch_Set_Point { get; set; }
        public string Fan_Speed_Step_1 { get; set; }
        public string Fan_Speed_Step_2 { get; set; }
        public string Speed_Diff_Between_Step_1_and_Step_2 { get; set; }
        public string Time_to_Reach_Fan_Speed_Step_1_Transition { get; set; }
        public string Time_to_Reach_Fan_Speed_Step_2_Transition { get; set; }
    }


    public class DisengagementTimeResultTest
    {
        public int Value { get; set; }
    }

    public class DisengagementTimeTest   // Slip_Time
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }

    }

    public class EngagementTimeResultTest
    {
        public int Value { get; set; }
    }

    public class EngagementTimeTest   // Slip_Time
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class EngineSpeedTest
    {
        /// <summary>
        /// An int, unlike the other measurements, so a fractional speed cannot be stored here.
        /// </summary>
        public int Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class MaxAllowedDisengagementTimeTest
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class MaxAllowedEngagementTimeTest
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

    public class MaximumAllowedSlipTest
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public string UnitGlobalDataRef { get; set; }
    }

   
}
