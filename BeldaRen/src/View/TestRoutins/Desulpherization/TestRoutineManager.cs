namespace BeldaRen.View.TestRoutins.Desulpherization
{
    /// <summary>
    /// Test routine manager shared by the routine pages; one instance serves the whole app.
    /// </summary>
    public class TestRoutineManager
    {
        public static TestRoutineManager Instance { get; } = new TestRoutineManager();
    }
}
