/*
 * Shows a list of GdImage items under a code used as the page title, and opens a zoom page for an
 * image the user taps. The tap handler takes the image from the tapped view's binding context and
 * passes the page title on.
 */
using System;
using System.Collections.Generic;
using BeldaRen.Model.ServerModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.GdAuthor
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]

    public partial class GdImagePage : ContentPage
    {
        public List<GdImage> gd_image;
        public GdImagePage(List<GdImage> gdimage, string Code)
        {
            // An empty list is set first so that gd_image is not null if InitializeComponent
            // throws; that exception is swallowed.
            gd_image = new List<GdImage>();
            try
            {
                InitializeComponent();
                // Title is set here because the tap handler later passes it to the zoom page.
                txtTitle.Text = Title = Code;
                images.ItemsSource = gd_image=gdimage;

            }
            catch (Exception)

            {
               
            }
        }
        void images_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            var currentSelection = e.CurrentSelection;
        }
        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // If the sender is not an Image or its context is not a GdImage, the cast throws,
                // the exception is swallowed and no page opens.
                var gdimage = (GdImage)((Image)sender).BindingContext;
                
                Navigation.PushAsync(new ImageZoomingPage(gdimage, Title));
            }
            catch (Exception)   
            {
            
            }
        }
        void BackClicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
