/*
 * Declares two nested row classes for this page, each pairing a central value with a vehicle value
 * of the same kind, plus a text color string for each side and a name, with no logic beyond
 * auto-properties.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.Controls;
using Torronix.Apis.Domain.Products;
using Xamarin.Forms.Internals;
using Torronix.Apis.ProductCommunication.Scheduler.Nodes;
using BeldaRen.Views;

namespace BeldaRen.View.Node
{
    public partial class ReadDataFromVehiclePage : BasePage
    {
        /// <summary>
        /// Every property is a settable string, so any left unassigned stays null.
        /// </summary>
        public class PartNumberModel
        {
            public string CentralPartNumber { get; set; }
            public string VehiclePartNumber { get; set; }
            public string VehicleTextColor { get; set; }
            public string CentralTextColor { get; set; }
            public string RepresentName { get; set; }
            

        }
        /// <summary>
        /// Has the same shape as PartNumberModel and differs only in its two number properties.
        /// </summary>
        public class SerialNumberModel
        {
            public string CentralSerialNumber { get; set; }
            public string VehicleSerialNumber { get; set; }
            public string VehicleTextColor { get; set; }
            public string CentralTextColor { get; set; }
            public string RepresentName { get; set; }
        }

    }
}
