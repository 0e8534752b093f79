using BeldaRen.Factory;

namespace BeldaRen.Interfaces
{
    /// <summary>
    /// Starts the platform's sign-in (browser) for the given services; the platform hands the
    /// result back through Login.StartSession.
    /// </summary>
    public interface ILoginStarter
    {
        void Login(IServiceFactory factory);
    }
}
