/*
 * Runs Tea2 tests on a node over a connection, backed by a test data source. Each call passes
 * input bytes with an explicit length and gets back a response code, output bytes and output
 * length by ref.
 */
namespace Torronix.ApciPlus.Tea2
{
    using Torronix.ApciPlus.ApciWrapper.ApciDb;
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Tea2.DataSource;

    public interface ITea2Test
    {
        ITestDataSource DataSource { get; set; }

        IConnection Connection { get; set; }

        TestInfo GetTestInfo();

        Tea2Node Node { get; }

        /// <summary>
        /// The lengths are bytes, so no length above 255 can be passed in or returned.
        /// </summary>
        void ExecuteTest(Fingerprint fingerPrint, byte[] inData, byte inDataLength, ref byte responseCode, ref byte[] outData, ref byte outDataLength);
        void GetTestResult(Fingerprint fingerPrint, ref byte responseCode, ref byte[] outData, ref byte outDataLength);
        void ControlOutput(Fingerprint fingerPrint, byte[] inData, byte inDataLength, ref byte responseCode, ref byte[] outData, ref byte outDataLength);
        void GetStatusInput(Fingerprint fingerPrint, byte[] inData, byte inDataLength, ref byte responseCode, ref byte[] outData, ref byte outDataLength);
        void ExchangeData(byte[] inData, byte inDataLength, ref byte[] outData, ref byte outDataLength);
        void SetECUNormalMode();
    }
}
