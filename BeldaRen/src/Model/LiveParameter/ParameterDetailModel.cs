/*
 * Describes one selectable parameter by its id, text, unit, ECU and model type, and key name.
 */
namespace BeldaRen.Model.LiveParameter
{
    public class ParameterDetailModel
    {
        public string ParametersID { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string ECUType { get; set; }
        public string ModelType { get; set; }
        public string KeyName { get; set; }
        /// <summary>
        /// Starts false on a new instance.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
