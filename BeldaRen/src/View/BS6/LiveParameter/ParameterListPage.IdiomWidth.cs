/*
 * Chooses a grid length by device idiom: the tablet or phone value as absolute units, otherwise
 * one star of proportional space.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BeldaRen.View.BS6;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class ParameterListPage : BeldaRen.Views.BasePage
    {
        private static GridLength IdiomWidth(double tablet, double phone)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    return new GridLength(tablet);
                case TargetIdiom.Phone:
                    return new GridLength(phone);
                // Any other idiom, such as desktop or unsupported, ignores both arguments.
                default:
                    return GridLength.Star;
            }
        }
    }
}
