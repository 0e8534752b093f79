// Stands in for the Android head project's ILogFile service.
using System;
using System.IO;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Appends each entry of the app's activity log to the day's log text file in the app's data
    /// folder, e.g. "BeldaRen.2024-03-05.log.look.txt", which IGdLocalFile.GetLogsData reads.
    /// </summary>
    public class LogFile : ILogFile
    {
        static readonly object FileLock = new object();

        public void success(string dateTime, string status, string message, string page)
        {
            var path = Path.Combine(AppDataFolder.Path, "BeldaRen." + DateTime.Now.ToString("yyyy-MM-dd") + ".log.look.txt");
            lock (FileLock)
            {
                File.AppendAllText(path, dateTime + " | " + status + " | " + message + " | " + page + Environment.NewLine);
            }
        }
    }
}
