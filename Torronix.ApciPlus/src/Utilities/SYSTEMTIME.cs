namespace Win32
{
    /// <summary>
    /// A calendar date and time of day split into fields, laid out like the Windows SYSTEMTIME
    /// structure. DayOfWeek counts from Sunday = 0.
    /// </summary>
    public struct SYSTEMTIME
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }
}
