/*
 * Holds one dongle's identity, address, status and package version as plain auto-properties; only
 * Enable calls OnPropertyChanged, so bindings see later changes to Enable alone.
 */
using BeldaRen.ViewModels;
using Torronix.Apis.VciService.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BeldaRen.View.ConnectDongle
{
    public class DisDongleModel : BaseViewModel
    {

        private bool enable;

        public string IpAddress { get; set; }

        public string DongleName { get; set; }

        public int DongleId { get; set; }

        public int SerialNumber { get; set; }

        public DeviceStatus DeviceStatus { get; set; }
        public string PackageVersion { get; set; }

        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                // The setter has no equality check, so assigning the current value still calls
                // OnPropertyChanged.
                enable = value;
                OnPropertyChanged(nameof(Enable));
            }
        }

    }
}
