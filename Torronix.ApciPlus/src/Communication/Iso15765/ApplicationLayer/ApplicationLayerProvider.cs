/*
 * Pairs a diagnostic services object with a tester address, both fixed at construction through
 * private setters; the constructor stores applicationLayer exactly as given, null included.
 */
namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    class ApplicationLayerProvider : IApplicationLayerProvider
    {
        public ApplicationLayerProvider(IDiagnosticServices applicationLayer, ushort testerAddress)
        {
            this.ApplicationLayer = applicationLayer;
            this.TesterAddress = testerAddress;
        }

        public IDiagnosticServices ApplicationLayer
        {
            get;
            private set;
        }

        public ushort TesterAddress
        {
            get;
            private set;
        }
    }
}
