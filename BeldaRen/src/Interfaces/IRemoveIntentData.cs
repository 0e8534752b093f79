namespace BeldaRen.Interfaces
{
    /// <summary>
    /// Forgets the sign-in data the platform received when the browser returned to the app.
    /// </summary>
    public interface IRemoveIntentData
    {
        void DeleteIntentData();
    }
}
