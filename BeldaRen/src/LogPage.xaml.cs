using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : ContentPage
    {
        public LogPage()
        {
          
            try
            {
            

                InitializeComponent();
           
              


            }
            catch (Exception ex)
            {

              
            }
        }

        void txtDedimal_Completed(object sender, EventArgs e)
        {

            try
            {
                // Convert.ToInt32 returns 0 for null text, so an empty field shows "0";
                // non-numeric or out-of-range text throws and is reported below in an alert.
                int value = Convert.ToInt32(txtDedimal.Text);
                // Negative values print as two's complement, e.g. -1 gives "FFFFFFFF".
                string hexValue = value.ToString("X");
                // The returned task is not awaited, so the handler returns before the alert
                // closes.
                DisplayAlert("Alert", hexValue, "OK");

            }
            catch (Exception ex)
            {
                DisplayAlert("Alert", ex.Message, "OK");
               

            }

        }



    }
}
