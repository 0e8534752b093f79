/*
 * Loads the page's XAML layout, binds its named elements to fields and builds item templates for
 * two tappable popup lists. The runtime initializer must run before any of these fields is read,
 * since each stays null until its named element is looked up in the loaded tree. Both template
 * factories build the same shadowed card layout and differ only in the bound path and the tap
 * handler they attach.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.Jobcard
{
    public partial class CreateJobCardPage : global::BeldaRen.Views.BasePage
    {
        /// <summary>
        /// Fills every named field from the loaded layout; each lookup depends on the matching
        /// x:Name in the XAML.
        /// </summary>
        private void __InitComponentRuntime()
        {

            // Must come first: the named elements only exist in the page's name scope once the
            // XAML has been loaded, so the lookups below would find nothing if run earlier.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::BeldaRen.View.Jobcard.CreateJobCardPage));
            // Each lookup uses the exact name string and the declared element type, so renaming an
            // element in the XAML also needs a change here or the field stays null.
            txtModel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "txtModel");
            box = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "box");
            txtModelNumber = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtModelNumber");
            txtModel1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "txtModel1");
            txtRegNo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtRegNo");
            txtChassisNo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtChassisNo");
            txtEngineNo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtEngineNo");
            txtVehModel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtVehModel");
            txtKMSCoveredNo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtKMSCoveredNo");
            txtComplaints = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "txtComplaints");
            IsBAJobcard = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "IsBAJobcard");
            BattName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BeldaRen.Controls.CustomEntry>(this, "BattName");
            BattVoltage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BeldaRen.Controls.CustomEntry>(this, "BattVoltage");
            BattPos = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BeldaRen.Controls.CustomEntry>(this, "BattPos");
            BattType = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BeldaRen.Controls.CustomEntry>(this, "BattType");
            RatedValue = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BeldaRen.Controls.CustomEntry>(this, "RatedValue");
            BtnContinue = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BeldaRen.Controls.ButtonText>(this, "BtnContinue");
            IsPopUpVisible = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "IsPopUpVisible");
            PopupTitle_ = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PopupTitle_");
            PopupList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "PopupList");
            IsNamePopUpVisible = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "IsNamePopUpVisible");
            PopupTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "PopupTitle");
            ClosePopup = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ImageButton>(this, "ClosePopup");
            PopupNameList = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "PopupNameList");
            NewBatteryName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::BeldaRen.Controls.CustomEntry>(this, "NewBatteryName");
            // This is a gesture recognizer rather than a visual element; a name gives page code
            // access to it as well.
            AddotherBatteryName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.TapGestureRecognizer>(this, "AddotherBatteryName");
        }

        /// <summary>
        /// Builds the item template whose label binds to the whole item rather than to one of its
        /// properties.
        /// </summary>
        private DataTemplate CreatePopupListItemTemplate()
        {
            // The factory runs once for each item view the list creates, so every item gets its
            // own label, frame, grid and tap recognizer.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    LineHeight = 1.3,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // A dynamic resource is looked up by key at runtime, so the label follows any
                // later change to that resource.
                label.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHS");
                // The path "." binds to the item itself, so this template suits lists whose items
                // can be shown as text directly.
                label.SetBinding(Label.TextProperty, new Binding("."));

                // The margin is left, top, right, bottom, giving 2 units above and below each
                // card, so adjacent cards sit 4 units apart.
                var frame = new Frame
                {
                    HasShadow = true,
                    Margin = new Thickness(0, 2, 0, 2),
                    Padding = new Thickness(15),
                    Content = label
                };

                var tap = new TapGestureRecognizer();
                // The handler receives the tapped grid as its sender, and the grid's binding
                // context is the list item it displays.
                tap.Tapped += TapGestureRecognizer_Tapped;

                var grid = new Grid();
                // Attaching the recognizer to the outer grid makes a tap anywhere on the card
                // count, including its padding.
                grid.GestureRecognizers.Add(tap);
                grid.Children.Add(frame);
                return grid;
            });
        }

        /// <summary>
        /// Builds the same card layout as the other template, but shows an item's Name property and
        /// sends taps to a different handler.
        /// </summary>
        private DataTemplate CreatePopupNameListItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    LineHeight = 1.3,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Items without a readable Name property leave the label empty, because the
                // binding cannot resolve.
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                label.SetDynamicResource(VisualElement.StyleProperty, "labelStyleHS");

                var frame = new Frame
                {
                    HasShadow = true,
                    Margin = new Thickness(0, 2, 0, 2),
                    Padding = new Thickness(15),
                    Content = label
                };

                var tap = new TapGestureRecognizer();
                // The list these items belong to routes its taps here, apart from the handler used
                // by the other template.
                tap.Tapped += TestStandardTapGestureRecognizer_Tapped;

                var grid = new Grid();
                grid.GestureRecognizers.Add(tap);
                grid.Children.Add(frame);
                return grid;
            });
        }
    }
}
