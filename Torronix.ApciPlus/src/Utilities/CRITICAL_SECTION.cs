namespace Win32
{
    /// <summary>
    /// Takes the place of the Windows CRITICAL_SECTION: each instance is an object to lock on, so
    /// code that entered and left a critical section now holds a lock on it.
    /// </summary>
    public sealed class CRITICAL_SECTION
    {
    }
}
