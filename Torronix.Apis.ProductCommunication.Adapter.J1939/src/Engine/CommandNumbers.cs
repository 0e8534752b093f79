namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    /// <summary>
    /// RP1210 SendCommand numbers the engine uses by name.
    /// </summary>
    public enum CommandNumbers : short
    {
        RP1210_Echo_Transmitted_Messages = 16,
        RP1210_Protect_J1939_Address = 19,
        RP1210_Set_J1939_Filter_Type = 25
    }
}
