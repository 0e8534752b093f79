namespace BeldaRen.View.TestRoutins.Desulpherization
{
    /// <summary>
    /// A test routine session that a routine page is opened for.
    /// </summary>
    public class DcTestRoutineSession
    {
    }
}
