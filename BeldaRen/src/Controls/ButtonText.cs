using Xamarin.Forms;

namespace BeldaRen.Controls
{
    /// <summary>
    /// The app's text button; the platform renderer gives it the app's look.
    /// </summary>
    public class ButtonText : Button
    {
    }
}
