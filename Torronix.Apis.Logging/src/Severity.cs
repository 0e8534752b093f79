namespace Torronix.Apis.Logging
{
    /// <summary>
    /// Ordered from least to most severe; providers keep a line when its severity is at or above
    /// their own.
    /// </summary>
    public enum Severity
    {
        Trace,
        Debug,
        Info,
        INFO = Info,
        Warn,
        Error,
        Fatal
    }
}
