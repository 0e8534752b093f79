/*
 * Unlocks a device by sending one fixed security request through an IDeviceRequest and accepting
 * only a response that contains the approval token.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Common.Unlock
{
    using Exceptions;
    using Interfaces.UnlockMechanism;

    public class Vocom2BasicUnlock : IDeviceUnlock
    {
        private readonly IDeviceRequest deviceRequest;

        public Vocom2BasicUnlock(IDeviceRequest deviceRequest)
        {
            this.deviceRequest = deviceRequest;
        }

        public void Unlock()
        {
            string response = deviceRequest.SendRequest("SECURITY_KEY=xxxxxxxxxxxxxxxx");
            // Line breaks are stripped first so the approval token still matches when the response
            // text splits it across lines. The match is case-sensitive.
            if (!RemoveSpecialCharacters(response).Contains("SECURITY_APPROVED"))
            {
                throw new UnlockDeviceException("Unable to unlock device");
            }
        }

        private string RemoveSpecialCharacters(string input)
        {
            return input.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
        }
    }
}
