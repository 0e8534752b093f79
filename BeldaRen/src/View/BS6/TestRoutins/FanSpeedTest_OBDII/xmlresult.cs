namespace BeldaRen.Helpers
{
    /// <summary>
    /// Result data of the last test, shared by the test pages.
    /// </summary>
    public static class xmlresult
    {
        public static object ResultData { get; set; }
    }
}
