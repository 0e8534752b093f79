// Stands in for the Android head project's main activity intent: the sign-in answer the browser brought back.
namespace BeldaRen.Host.Services
{
    /// <summary>
    /// The redirect URI (with the sign-in answer) that the browser last handed to the app.
    /// </summary>
    public static class SignInIntent
    {
        public static string Data { get; set; }
    }
}
