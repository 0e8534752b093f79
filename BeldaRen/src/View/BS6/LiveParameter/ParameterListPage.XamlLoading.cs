/*
 * Loads the page's XAML at runtime, binds its named elements to the page's fields, and runs
 * StartRoutine when the page loads, writing any exception from it to the debug output.
 */
using System;
using BeldaRen.Controls;
using BeldaRen.Models;
using BeldaRen.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class ParameterListPage : BasePage
    {
        #region public Methods

        void __InitComponentRuntime()
        {

            // FindByName returns null when the XAML has no element with that name.
            Extensions.LoadFromXaml(this, typeof(ParameterListPage));
            // The lookups must come after LoadFromXaml, because the named elements exist only once
            // the XAML has been loaded.
            txtSearch = this.FindByName<CustomEntry>("txtSearch");
            imgClose = this.FindByName<Image>("imgClose");
            btn_exit = this.FindByName<ImageButton>("btn_exit");
            grd_tab = this.FindByName<Grid>("grd_tab");
            EmsView = this.FindByName<Grid>("EmsView");
            ems_List = this.FindByName<ListView>("ems_List");
            IecuView = this.FindByName<Grid>("IecuView");
            iecu_List = this.FindByName<ListView>("iecu_List");
            AcmView = this.FindByName<Grid>("AcmView");
            acm_List = this.FindByName<ListView>("acm_List");
            TgwView = this.FindByName<Grid>("TgwView");
            tgw_List = this.FindByName<ListView>("tgw_List");
            btnContinue = this.FindByName<ButtonText>("btnContinue");
        }

        /// <summary>
        /// As an async void handler, it has no caller that could observe an exception, so the try
        /// block is where StartRoutine's exceptions are handled.
        /// </summary>
        private async void PageLoaded(object sender, EventArgs e)
        {
            try
            {
                await StartRoutine();
            }
            catch (Exception IpException)
            {
                // Failures are only written to the debug output, and the page shows nothing to the
                // user.
                System.Diagnostics.Debug.WriteLine(IpException);
            }
        }
        #endregion
        #region Private Methods

        #endregion
    }
}
