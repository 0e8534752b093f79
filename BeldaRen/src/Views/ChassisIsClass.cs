/*
 * Plain data holder of four settable string properties, each null until assigned, with no
 * validation.
 */
namespace BeldaRen.Views
{
    public class ChassisIsClass
    {
        public string ChassisId { get; set; }
        public string ChassisNumber { get; set; }
        public string ChassisSeries { get; set; }
        public string ReName { get; set; }
    }
}
