namespace BeldaRen.Interfaces
{
    /// <summary>
    /// The app's own activity log.
    /// </summary>
    public interface ILogFile
    {
        void success(string dateTime, string status, string message, string page);
    }
}
