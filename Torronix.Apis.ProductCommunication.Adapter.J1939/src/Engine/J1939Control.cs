namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    /// <summary>
    /// Control byte values, the first data byte of an acknowledgement.
    /// </summary>
    public enum J1939Control : byte
    {
        ControlByteNak = 1
    }
}
