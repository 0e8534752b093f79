// Stands in for Acr.UserDialogs' UserDialogs: the shared dialog service of the app.
namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }
}
