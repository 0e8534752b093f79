namespace Torronix.Apis.Logging
{
    /// <summary>
    /// Where formatted log lines go: a file, log4net, the online log service.
    /// </summary>
    public interface IProvider
    {
        void Write(string logMessage, Severity severity);
    }
}
