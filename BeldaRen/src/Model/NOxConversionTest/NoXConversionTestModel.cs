/*
 * Shapes a NOx conversion test result: the outer model carries status, ids and times,
 * RoutineOutput.Value groups thirteen inlet, outlet and urea checks, and each check is its own
 * wrapper type around one int. No reference property is initialized, so any link in
 * RoutineOutput.Value.X.Value is null when its JSON key is absent.
 */
using System;

namespace BeldaRen.Model.NOxConversionTest
{
    public class NOxConversionTestModel
    {
        public RoutineOutputModel RoutineOutput { get; set; }
        public int StatusByte { get; set; }
        public string Identifier { get; set; }
        public string CorrelationId { get; set; }
        /// <summary>
        /// Both times default to DateTime.MinValue if the reply omits them.
        /// </summary>
        public DateTime CreationTime { get; set; }
        public DateTime ExecutionTime { get; set; }
    }


    /// <summary>
    /// Each property has its own wrapper type, so a result cannot be assigned across properties
    /// even though every wrapper holds just an int.
    /// </summary>
    public class ValueModel
    {
        public InletLambdaHighResponseModel InletLambdaHighResponse { get; set; }
        public InletLambdaLowResponseModel InletLambdaLowResponse { get; set; }
        public InletNOxHighResponseModel InletNOxHighResponse { get; set; }
        public InletNOxLowResponseModel InletNOxLowResponse { get; set; }
        public InletNOxRationalityResponseModel InletNOxRationalityResponse { get; set; }
        public InletNOxZeroResponseModel InletNOxZeroResponse { get; set; }
        public OutletLambdaHighResponseModel OutletLambdaHighResponse { get; set; }
        public OutletLambdaLowResponseModel OutletLambdaLowResponse { get; set; }
        public OutletNOxHighResponseModel OutletNOxHighResponse { get; set; }
        public OutletNOxLowResponseModel OutletNOxLowResponse { get; set; }
        public OutletNOxRationalityResponseModel OutletNOxRationalityResponse { get; set; }
        public OutletNOxZeroResponseModel OutletNOxZeroResponse { get; set; }
        public UreaEfficiencyResponseModel UreaEfficiencyResponse { get; set; }
    }

    /// <summary>
    /// Reading InletLambdaHighResponse.Value needs RoutineOutput, its Value and this wrapper all
    /// non-null, or a NullReferenceException follows.
    /// </summary>
    public class InletLambdaHighResponseModel
    {
        public int Value { get; set; }
    }

    public class InletLambdaLowResponseModel
    {
        public int Value { get; set; }
    }

    public class InletNOxHighResponseModel
    {
        public int Value { get; set; }
    }

    public class InletNOxLowResponseModel
    {
        public int Value { get; set; }
    }

    public class InletNOxRationalityResponseModel
    {
        public int Value { get; set; }
    }

    public class InletNOxZeroResponseModel
    {
        public int Value { get; set; }
    }

    public class OutletLambdaHighResponseModel
    {
        public int Value { get; set; }
    }

    public class OutletLambdaLowResponseModel
    {
        public int Value { get; set; }
    }

    public class OutletNOxHighResponseModel
    {
        public int Value { get; set; }
    }

    public class OutletNOxLowResponseModel
    {
        public int Value { get; set; }
    }

    public class OutletNOxRationalityResponseModel
    {
        public int Value { get; set; }
    }

    public class OutletNOxZeroResponseModel
    {
        public int Value { get; set; }
    }

    public class RoutineOutputModel
    {
        public ValueModel Value { get; set; }
    }

    /// <summary>
    /// Declared after RoutineOutputModel yet used by ValueModel; declaration order within a C#
    /// namespace does not matter.
    /// </summary>
    public class UreaEfficiencyResponseModel
    {
        public int Value { get; set; }
    }
}
