/*
 * Serves as the base for the J1939 lamp types. Derived constructors decode their bit pair from the
 * lamp bytes into Active, and into FlashStatus through GetFlashStatus. ToString renders both
 * values for display.
 */
using System.Text;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class J1939Lamp : IJ1939Lamp
    {
        public bool Active { get; protected set; }

        public FlashStatus FlashStatus { get; protected set; }

        /// <summary>
        /// Maps a two-bit code: 0 to Slow, 1 to Fast and 3 to Off. The value 2, or any other value,
        /// falls back to Slow.
        /// </summary>
        protected FlashStatus GetFlashStatus(int flashStatus)
        {
            switch (flashStatus)
            {
                case 0: return FlashStatus.Slow;
                case 1: return FlashStatus.Fast;
                case 3: return FlashStatus.Off;
                default:
                    return FlashStatus.Slow;
            }
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            var active = Active ? "On" : "Off";

            string flashStatus;
            switch (FlashStatus)
            {
                case FlashStatus.Slow:
                    flashStatus = "Slow";
                    break;
                case FlashStatus.Fast:
                    flashStatus = "Fast";
                    break;
                case FlashStatus.Off:
                    flashStatus = "Off";
                    break;
                // Reached only when FlashStatus holds a value outside its three named members.
                default:
                    flashStatus = "(error)";
                    break;
            }

            stringBuilder.Append($"Active '{active}', Flash: '{flashStatus}'.");

            return stringBuilder.ToString();
        }
    }
}
