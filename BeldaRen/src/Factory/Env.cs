namespace BeldaRen.Factory
{
    /// <summary>
    /// The backend environment the services are created for.
    /// </summary>
    public enum Env
    {
        Prod
    }
}
