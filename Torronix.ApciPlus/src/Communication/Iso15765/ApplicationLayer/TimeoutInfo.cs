namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    /// <summary>
    /// What a timeout event of an ITimingEvent reports.
    /// </summary>
    public class TimeoutInfo
    {
    }
}
