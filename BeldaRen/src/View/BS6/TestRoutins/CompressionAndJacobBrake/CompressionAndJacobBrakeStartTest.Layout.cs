/*
 * Builds the brake-test start page entirely in code. The page has a red header with back and exit
 * buttons, a title, and two labels bound to the binding context's UserId and ChessisId, above a
 * scrollable white body. The body lists the info and action steps, followed by the test buttons.
 * GetStaticResource supplies colors and styles, and CreateSectionLabel and CreateStepGrid build
 * the row-placed children. RegisterElementName adds the named controls to the page's name scope.
 */
using BeldaRen.Controls;
using BeldaRen.Converters;
using BeldaRen.Model;
using BeldaRen.Views;
using System;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Scheduler.Activity;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Torronix.Apis.ProductCommunication.Scheduler.Routines;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BeldaRen.View.BS6.TestRoutins.CompressionAndJacobBrake
{
    public partial class CompressionAndJacobBrakeStartTest : BasePage
    {
        /// <summary>
        /// These five fields stay null until InitializeComponent runs, which the constructor does
        /// before anything else.
        /// </summary>
        private Label txtTitle;
        private ImageButton btn_exit;
        private ButtonText BtnTestDrive;
        private ButtonText BtnStationaryTestBPD;
        private ButtonText BtnBigDosingTestCB;

        /// <summary>
        /// Builds the page in code. Visibility of the three test buttons is set here:
        /// BtnBigDosingTestCB starts visible, while BtnTestDrive and BtnStationaryTestBPD start
        /// hidden; BtnTestDrive shares grid row 2 with BtnBigDosingTestCB.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)GetStaticResource("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Resources.Add("inverter", new NegateBooleanConverter());

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 57, Tablet = 64 } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = (Color)GetStaticResource("RedColor")
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var backButton = new ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = (Color)GetStaticResource("RedColor")
            };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BtnBackClicked;
            headerGrid.Children.Add(backButton);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Compression/Jacob Brake Test",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_exit = new ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = (Color)GetStaticResource("RedColor")
            };
            Grid.SetColumn(btn_exit, 2);
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit);

            var userInfoGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(userInfoGrid, 3);
            userInfoGrid.RowDefinitions.Add(new RowDefinition());
            userInfoGrid.RowDefinitions.Add(new RowDefinition());

            var userIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(userIdLabel, 0);
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            userInfoGrid.Children.Add(userIdLabel);

            var chassisIdLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(chassisIdLabel, 1);
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            userInfoGrid.Children.Add(chassisIdLabel);

            headerGrid.Children.Add(userInfoGrid);
            rootGrid.Children.Add(headerGrid);

            // Body
            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 1);

            var contentGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 15,
                Padding = new Thickness(15)
            };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Phone = 45, Tablet = 55 } });

            var infoGrid = new Grid { RowSpacing = 7 };
            Grid.SetRow(infoGrid, 0);
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.Children.Add(CreateSectionLabel(0, "Info", true));
            infoGrid.Children.Add(CreateStepGrid(1, "Start the test."));
            infoGrid.Children.Add(CreateStepGrid(2, "Wait until test has completed (Engine at idle rpm)."));
            contentGrid.Children.Add(infoGrid);

            var actionGrid = new Grid { RowSpacing = 7 };
            Grid.SetRow(actionGrid, 1);
            for (int rowIndex = 0; rowIndex < 6; rowIndex++)
            {
                actionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            actionGrid.Children.Add(CreateSectionLabel(0, "Action", true));
            actionGrid.Children.Add(CreateSectionLabel(1, "Perform the following during the test drive :", false));
            actionGrid.Children.Add(CreateStepGrid(2, "Put the retarder stalk in the position for the wanted braking power."));
            actionGrid.Children.Add(CreateStepGrid(3, "Increase engine & vehicle speed as needed."));
            actionGrid.Children.Add(CreateStepGrid(4, "Ensure the conditions for the engine oil temperature  and the air pressure are fulfilled."));
            actionGrid.Children.Add(CreateStepGrid(5, "Release the Accelerator pedal."));
            contentGrid.Children.Add(actionGrid);

            BtnTestDrive = new ButtonText
            {
                Text = "Test drive",
                Style = (Style)GetStaticResource("BlueBtnStyle"),
                IsVisible = false
            };
            Grid.SetRow(BtnTestDrive, 2);
            BtnTestDrive.Clicked += BtnTestDrive_Clicked;
            contentGrid.Children.Add(BtnTestDrive);

            BtnStationaryTestBPD = new ButtonText
            {
                Text = "Stationary Test – Back Pressure device (Engine not running)",
                IsVisible = false,
                Style = (Style)GetStaticResource("BlueBtnStyle")
            };
            Grid.SetRow(BtnStationaryTestBPD, 3);
            BtnStationaryTestBPD.Clicked += BtnStationaryTestBPD_Clicked;
            contentGrid.Children.Add(BtnStationaryTestBPD);

            BtnBigDosingTestCB = new ButtonText
            {
                Text = "Stationary Test – Compression Brake (Engine Running)",
                Style = (Style)GetStaticResource("BlueBtnStyle")
            };
            Grid.SetRow(BtnBigDosingTestCB, 2);
            BtnBigDosingTestCB.Clicked += BtnBigDosingTestCB_Clicked;
            contentGrid.Children.Add(BtnBigDosingTestCB);

            scrollView.Content = contentGrid;
            rootGrid.Children.Add(scrollView);

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "txtTitle", txtTitle);
            RegisterElementName(nameScope, "btn_exit", btn_exit);
            RegisterElementName(nameScope, "BtnTestDrive", BtnTestDrive);
            RegisterElementName(nameScope, "BtnStationaryTestBPD", BtnStationaryTestBPD);
            RegisterElementName(nameScope, "BtnBigDosingTestCB", BtnBigDosingTestCB);

            Content = rootGrid;
        }

        private static void RegisterElementName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // Only fills StyleId when it is unset, so an id assigned earlier is kept rather than
            // overwritten by the scope name.
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        /// <summary>
        /// Looks in the page's own resources first, then the application's, so a page-level key
        /// shadows an app-wide one. Returns null when neither has the key; callers cast the result
        /// directly, so a missing Color key throws at the cast.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Sets FontSize after applying the style, so the 18 overrides any size the style defines.
        /// </summary>
        private Label CreateSectionLabel(int row, string text, bool bold)
        {
            // If labelStyleHS is not found, the cast gives a null Style and the label keeps its
            // default look instead of throwing, unlike the Color casts.
            var sectionLabel = new Label
            {
                Text = text,
                Style = (Style)GetStaticResource("labelStyleHS"),
                FontSize = 18
            };
            // When bold is false, no FontAttributes are set here, so whatever the style supplies
            // stays in effect.
            if (bold)
            {
                sectionLabel.FontAttributes = FontAttributes.Bold;
            }
            // The row is read by whichever grid the caller adds the label to. Callers pass indices
            // inside that grid's row definitions, such as 0 and 1 among actionGrid's six rows.
            Grid.SetRow(sectionLabel, row);
            return sectionLabel;
        }

        private Grid CreateStepGrid(int row, string text)
        {
            var stepGrid = new Grid { ColumnSpacing = 2 };
            Grid.SetRow(stepGrid, row);
            // The 10-wide first column stays empty and acts as an indent; the bullet sits in the
            // 7-wide second column.
            stepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            stepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 7 });
            // The star column takes the remaining width so long step text wraps. On a 300-wide
            // grid it gets 300 - 10 - 7 - 2×2 spacing = 279.
            stepGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Top alignment keeps the dash beside the first line when the step text wraps.
            var bulletLabel = new Label
            {
                Text = "-",
                Style = (Style)GetStaticResource("labelStyleHS"),
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(bulletLabel, 1);
            stepGrid.Children.Add(bulletLabel);

            var textLabel = new Label
            {
                Text = text,
                Style = (Style)GetStaticResource("labelStyleHS")
            };
            Grid.SetColumn(textLabel, 2);
            stepGrid.Children.Add(textLabel);

            return stepGrid;
        }
    }
}
