// Stands in for the Android platform API (Android.Util.Log).
using System;

namespace Android.Util
{
    /// <summary>
    /// The system log. Each entry is written to standard error as one line in the logcat brief
    /// format, for example "I/APCI-TCP: connected".
    /// </summary>
    public static partial class Log
    {
        public static int Debug(string tag, string msg)
        {
            return Write('D', tag, msg);
        }

        public static int Debug(string tag, string format, params object[] args)
        {
            return Write('D', tag, string.Format(format, args));
        }

        public static int Info(string tag, string msg)
        {
            return Write('I', tag, msg);
        }

        public static int Info(string tag, string format, params object[] args)
        {
            return Write('I', tag, string.Format(format, args));
        }

        public static int Warn(string tag, string msg)
        {
            return Write('W', tag, msg);
        }

        public static int Warn(string tag, string format, params object[] args)
        {
            return Write('W', tag, string.Format(format, args));
        }

        public static int Error(string tag, string msg)
        {
            return Write('E', tag, msg);
        }

        public static int Error(string tag, string format, params object[] args)
        {
            return Write('E', tag, string.Format(format, args));
        }

        /// <summary>
        /// Returns the number of characters written, as the platform returns the bytes written.
        /// </summary>
        private static int Write(char priority, string tag, string msg)
        {
            string line = string.Format("{0}/{1}: {2}", priority, tag, msg);
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
