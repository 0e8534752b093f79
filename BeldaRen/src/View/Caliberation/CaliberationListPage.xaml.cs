/*
 * Holds one list row as five strings: code, description, old value, new value and unit.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Caliberation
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
