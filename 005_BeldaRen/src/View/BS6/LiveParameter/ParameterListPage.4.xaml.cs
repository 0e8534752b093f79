using System;
using BeldaRen.Controls;
using BeldaRen.Core.Common;
using BeldaRen.Core.Common.Fakes;
using BeldaRen.Core.Factories;
using BeldaRen.Core.Interfaces;
using BeldaRen.Core.ViewModel;
using BeldaRen.Models;
using BeldaRen.Resx;
using BeldaRen.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.LiveParameter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterListPage : BasePage
    {
        #region public Methods

        void __InitComponentRuntime()
        {

            // FindByName returns null when the XAML has no element with that name.
            Extensions.LoadFromXaml(this, typeof(ParameterListPage));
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

        private async void PageLoaded(object sender, EventArgs e)
        {
            try
            {
                StartRoutine();
            }
            catch (Exception IpException)
            {
            }
        }
        #endregion
        #region Private Methods

        private DataTemplate CreateParameterItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // grid, labels and checkbox.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 2,
                    Margin = new Thickness(0, 8, 0, 8)
                };
                // On a tablet the fixed columns are 70 and 35 wide, against 65 and 30 on a phone.
                // The star column takes the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = Device.Idiom == TargetIdiom.Tablet ? new GridLength(70) : new GridLength(65) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = Device.Idiom == TargetIdiom.Tablet ? new GridLength(35) : new GridLength(30) });

                var codeLabel = new Label { Style = FindStyle("labelStyleHS") };
                // Binding paths are the item's property names. If a name doesn't match, the label
                // stays blank and no error is raised.
                codeLabel.SetBinding(Label.TextProperty, "code");
                Grid.SetColumn(codeLabel, 0);
                grid.Children.Add(codeLabel);

                var nameLabel = new Label { Style = FindStyle("labelStyleHS") };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "short_name");
                grid.Children.Add(nameLabel);

                var selectBox = new CheckBox { Style = FindStyle("CheckBoxStyle") };
                Grid.SetColumn(selectBox, 2);
                // IsChecked binds two-way by default, so ticking the box writes IsSelected back to
                // the item.
                selectBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                grid.Children.Add(selectBox);

                return new ViewCell { View = grid };
            });
        }

        private Style FindStyle(string key)
        {
            object value;
            // Page resources are checked before application resources, so a page-level style
            // overrides an app-wide one with the same key. A key that is missing, or that maps to
            // something other than a Style, yields null, and the control keeps its default look.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }

        #endregion
    }
}
