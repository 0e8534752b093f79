namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    /// <summary>
    /// Makes a request be sent again every RepeatRequestPeriod milliseconds until a response
    /// arrives or P2Client runs out. With BreakOnTimeoutAOrError a transmit timeout or bus error
    /// ends the detection at once.
    /// </summary>
    public class DetectionMode
    {
        public int RepeatRequestPeriod { get; set; }

        public bool BreakOnTimeoutAOrError { get; set; }
    }
}
