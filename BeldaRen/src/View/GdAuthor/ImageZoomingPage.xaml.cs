/*
 * Displays one GdImage full-page under a code header and pops back to the previous page when the
 * back control is clicked.
 */
using BeldaRen.Model.ServerModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.GdAuthor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageZoomingPage : ContentPage
    {
        public ImageZoomingPage(GdImage gdImage, string code)
        {
            InitializeComponent();
            txtTitle.Text = Title = code;
            img.Source = (ImageSource)gdImage.gdimage;
            // Overwrites the Title just set from code, so the page Title ends as the image name
            // while txtTitle still shows the code.
            Title = gdImage.gdname;
        }

        private void BackClicked(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
