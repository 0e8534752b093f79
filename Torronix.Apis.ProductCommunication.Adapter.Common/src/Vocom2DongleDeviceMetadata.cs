/*
 * Immutable description of a Vocom II dongle: its IP address, authentication method and vendor
 * details, all set once by the constructor.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    public class Vocom2DongleDeviceMetadata : IDeviceMetadata
    {
        public string IpAddress { get; }

        public AuthenticationMethod AuthenticationMethod { get; }

        public string VendorAssembly { get; }

        public string VendorName { get; }

        /// <summary>
        /// The parameters run vendor name, then vendor assembly, which is not the property order,
        /// so positional callers must match this order.
        /// </summary>
        public Vocom2DongleDeviceMetadata(string ip, string vendorName, string vendorAssembly, AuthenticationMethod authenticationMethod)
        {
            IpAddress = ip;
            VendorAssembly = vendorAssembly;
            VendorName = vendorName;
            AuthenticationMethod = authenticationMethod;
        }
    }
}
