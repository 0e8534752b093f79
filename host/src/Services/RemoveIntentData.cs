// Stands in for the Android head project's IRemoveIntentData service.
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// Forgets the sign-in answer the browser brought back.
    /// </summary>
    public class RemoveIntentData : IRemoveIntentData
    {
        public void DeleteIntentData()
        {
            SignInIntent.Data = null;
        }
    }
}
