/*
 * Holds one parameter row entirely as text: code, description, unit, and old and new values, with
 * no conversion or checks.
 */
namespace BeldaRen.View.Parameter
{
    public class ListModel
    {

        public string Code { get; set; }
        public string Description { get; set; }
        public string NewValue { get; set; }
        public string Unit { get; set; }
        public string OldValue { get; set; }
    }
}
