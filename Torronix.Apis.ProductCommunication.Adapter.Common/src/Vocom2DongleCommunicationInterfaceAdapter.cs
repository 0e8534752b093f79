/*
 * Wraps a Vocom II dongle at a given IP address as a communication interface and handles getting
 * access to it. The constructor builds the dongle object and its settings from the metadata, and
 * the carrier method hands both out together. Authentication reserves or unlocks the dongle
 * according to the metadata's method, and release calls the dongle's ReleaseAdapter.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    using System;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using ApciPlus.AuthService;
    using Logging;
    using ServicesGateway;
    using ApciPlus.Architecture;
    using Infrastructure.Messages;
    using Interfaces;
    using Interfaces.UnlockMechanism;
    using VocomAuthentication;
    using Vocom2Rp1210Client;

    internal sealed class Vocom2DongleCommunicationInterfaceAdapter
        : AdapterBase<ICommunicationInterfaceAdapter>, ICommunicationInterfaceAdapter, ICommunicationInterfaceAdapterAuthenticator
    {
        private readonly AuthenticationMethod authenticationMethod;
        private readonly CsdkVocom2Dongle adapter;
        private readonly Vocom2Rp1210ClienAdapterSettings adapterSettings;
        private readonly IDeviceUnlock deviceUnlock;

        public Vocom2DongleCommunicationInterfaceAdapter(Vocom2DongleDeviceMetadata deviceMetadata, IDeviceUnlock deviceUnlock)
        {
            // The last argument turns on SSL only for the Ssl method. The two strings are fixed
            // identifiers passed to the dongle object as they stand.
            adapter = new CsdkVocom2Dongle("VocomIIV3WithJ1939", "VocomII Variant 3 With J1939", deviceMetadata.IpAddress, deviceMetadata.AuthenticationMethod == AuthenticationMethod.Ssl);
            adapterSettings = new Vocom2Rp1210ClienAdapterSettings(deviceMetadata.IpAddress);
            authenticationMethod = deviceMetadata.AuthenticationMethod;
            this.deviceUnlock = deviceUnlock;
        }

        public CommunicationInterfaceCarrier GetCommunicationInterfaceCarrier()
        {
            return new CommunicationInterfaceCarrier
            {
                CommunicationInterface = adapter,
                CommunicationInterfaceSettings = adapterSettings
            };
        }

        public Task AuthenticateCommunicationInterface(ILog log, IPingAccessGateway pingAccessGateway)
        {
            // The authentication service is built before the task starts, even though only the Ssl
            // case uses it.
            var vocomAuthServiceAdapter = new Vocom2AuthServiceAdapter(log, pingAccessGateway);
            var authService = new AuthService(vocomAuthServiceAdapter);
            // This runs on a thread-pool task, so the blocking reservation or HTTP unlock does not
            // hold up the caller. Failures inside the switch, including an unsupported method,
            // fault the returned task rather than throwing here.
            return Task.Run(
                () =>
                    {
                        switch (authenticationMethod)
                        {
                            case AuthenticationMethod.Ssl:
                                adapter.ReserveAdapter(authService);
                                break;

                            // SeedAndKey and Basic take the same path. Both rely on the injected
                            // IDeviceUnlock, so whoever builds this adapter chooses which unlock
                            // runs.
                            case AuthenticationMethod.SeedAndKey:
                                deviceUnlock.Unlock();
                                break;

                            case AuthenticationMethod.Basic:
                                deviceUnlock.Unlock();
                                break;

                            // None needs no step, and the task completes at once.
                            case AuthenticationMethod.None:
                                break;

                            default:
                                throw new ArgumentOutOfRangeException($"Authentication method {authenticationMethod} not supported.");
                        }
                    });
        }

        /// <summary>
        /// This calls ReleaseAdapter whichever authentication method was used.
        /// </summary>
        public void ReleaseCommunicationInterface()
        {
            adapter.ReleaseAdapter();
        }
    }
}
