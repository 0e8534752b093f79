#pragma warning disable 1591

using System.Collections.Generic;
using BeldaRen.Controls;
using BeldaRen.Views;
using Xamarin.Forms;

namespace BeldaRen.View.BS6.TestRoutins.CompressionTest {

    public partial class CompressionTestStartPage : BasePage {
        private Label txtTitle;
        private ImageButton btn_exit;
        private Label txtEngineRPM;
        private Grid CylinderMainGrid;
        private Grid GrdCylinder1;
        private Grid grdCylinder2;
        private Grid grdCylinder3;
        private Grid grdCylinder4;
        private Grid grdCylinder5;
        private Grid grdCylinder6;
        private BoxView boxViewCylinder1;
        private BoxView boxViewCylinder2;
        private BoxView boxViewCylinder3;
        private BoxView boxViewCylinder4;
        private BoxView boxViewCylinder5;
        private BoxView boxViewCylinder6;
        private Label lblCylinder1;
        private Label lblCylinder2;
        private Label lblCylinder3;
        private Label lblCylinder4;
        private Label lblCylinder5;
        private Label lblCylinder6;
        private Label txtCrackSms;
        private Grid btnOKNNotOk;
        private ButtonText btnOk;
        private ButtonText btnNotOk;

        private void InitializeComponent() {
            BackgroundColor = (Color)FindStaticResource("BgColor");
            NavigationPage.SetHasNavigationBar(this, false);
            Title = "Compression test routine";
            ControlTemplate = (ControlTemplate)FindStaticResource("TestLoader");

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Tablet = 64, Phone = 57 } });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header bar
            var headerGrid = new Grid {
                ColumnSpacing = 3,
                BackgroundColor = (Color)FindStaticResource("RedColor")
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var backButton = new ImageButton {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = (Color)FindStaticResource("RedColor")
            };
            Grid.SetRow(backButton, 0);
            backButton.Clicked += BackClicked;
            headerGrid.Children.Add(backButton);

            txtTitle = new Label {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Compression Test Routine",
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 16, Tablet = 18 }
            };
            Grid.SetColumn(txtTitle, 1);
            headerGrid.Children.Add(txtTitle);

            btn_exit = new ImageButton {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = (Color)FindStaticResource("RedColor")
            };
            Grid.SetColumn(btn_exit, 2);
            btn_exit.Clicked += BtnExitClicked;
            headerGrid.Children.Add(btn_exit);

            var userGrid = new Grid { RowSpacing = 0 };
            Grid.SetColumn(userGrid, 3);
            userGrid.RowDefinitions.Add(new RowDefinition());
            userGrid.RowDefinitions.Add(new RowDefinition());

            var userIdLabel = new Label {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(userIdLabel, 0);
            userIdLabel.SetBinding(Label.TextProperty, new Binding("UserId"));
            userGrid.Children.Add(userIdLabel);

            var chassisIdLabel = new Label {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = new OnIdiom<double> { Phone = 12, Tablet = 14 }
            };
            Grid.SetRow(chassisIdLabel, 1);
            chassisIdLabel.SetBinding(Label.TextProperty, new Binding("ChessisId"));
            userGrid.Children.Add(chassisIdLabel);

            headerGrid.Children.Add(userGrid);
            rootGrid.Children.Add(headerGrid);

            // Body
            var bodyGrid = new Grid {
                RowSpacing = 15,
                Margin = new OnIdiom<Thickness> {
                    Tablet = new Thickness(17, 10, 17, 5),
                    Phone = new Thickness(12, 10, 12, 5)
                }
            };
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = 10 });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Tablet = 135, Phone = 125 } });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            txtEngineRPM = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black
            };
            Grid.SetRow(txtEngineRPM, 1);
            bodyGrid.Children.Add(txtEngineRPM);

            CylinderMainGrid = new Grid {
                ColumnSpacing = 3,
                IsVisible = false
            };
            Grid.SetRow(CylinderMainGrid, 2);
            for (int i = 0; i < 6; i++) {
                CylinderMainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            GrdCylinder1 = CreateCylinderGrid(0, "Cylinder 1", out boxViewCylinder1, out lblCylinder1);
            CylinderMainGrid.Children.Add(GrdCylinder1);
            grdCylinder2 = CreateCylinderGrid(1, "Cylinder 2", out boxViewCylinder2, out lblCylinder2);
            CylinderMainGrid.Children.Add(grdCylinder2);
            grdCylinder3 = CreateCylinderGrid(2, "Cylinder 3", out boxViewCylinder3, out lblCylinder3);
            CylinderMainGrid.Children.Add(grdCylinder3);
            grdCylinder4 = CreateCylinderGrid(3, "Cylinder 4", out boxViewCylinder4, out lblCylinder4);
            CylinderMainGrid.Children.Add(grdCylinder4);
            grdCylinder5 = CreateCylinderGrid(4, "Cylinder 5", out boxViewCylinder5, out lblCylinder5);
            CylinderMainGrid.Children.Add(grdCylinder5);
            grdCylinder6 = CreateCylinderGrid(5, "Cylinder 6", out boxViewCylinder6, out lblCylinder6);
            CylinderMainGrid.Children.Add(grdCylinder6);

            bodyGrid.Children.Add(CylinderMainGrid);

            txtCrackSms = new Label {
                Text = "Crank the vehicle and hold the key till cranking stops automatically.",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 17,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Red,
                IsVisible = false
            };
            Grid.SetRow(txtCrackSms, 3);
            bodyGrid.Children.Add(txtCrackSms);

            btnOKNNotOk = new Grid {
                VerticalOptions = LayoutOptions.EndAndExpand,
                IsVisible = true
            };
            Grid.SetRow(btnOKNNotOk, 4);
            btnOKNNotOk.ColumnDefinitions.Add(new ColumnDefinition());
            btnOKNNotOk.ColumnDefinitions.Add(new ColumnDefinition());

            btnOk = new ButtonText {
                Text = "Ok",
                Style = (Style)FindStaticResource("BlueBtnStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(btnOk, 0);
            btnOk.Clicked += btnOk_Clicked;
            btnOKNNotOk.Children.Add(btnOk);

            btnNotOk = new ButtonText {
                Text = "Not Ok",
                Style = (Style)FindStaticResource("BlueBtnStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(btnNotOk, 1);
            btnNotOk.Clicked += btnNotOk_Clicked;
            btnOKNNotOk.Children.Add(btnNotOk);

            bodyGrid.Children.Add(btnOKNNotOk);
            rootGrid.Children.Add(bodyGrid);

            Content = rootGrid;
        }

        private Grid CreateCylinderGrid(int column, string caption, out BoxView boxView, out Label valueLabel) {
            var cylinderGrid = new Grid {
                BackgroundColor = Color.LightGray,
                IsVisible = false
            };
            Grid.SetColumn(cylinderGrid, column);
            cylinderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            cylinderGrid.RowDefinitions.Add(new RowDefinition { Height = new OnIdiom<GridLength> { Tablet = 30, Phone = 20 } });

            boxView = new BoxView { VerticalOptions = LayoutOptions.EndAndExpand };
            Grid.SetRow(boxView, 0);
            cylinderGrid.Children.Add(boxView);

            valueLabel = new Label {
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14
            };
            Grid.SetRow(valueLabel, 0);
            cylinderGrid.Children.Add(valueLabel);

            var captionGrid = new Grid { BackgroundColor = Color.White };
            Grid.SetRow(captionGrid, 1);

            var captionLabel = new Label {
                Text = caption,
                Style = (Style)FindStaticResource("labelStyleHC"),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = new OnIdiom<double> { Phone = 10, Tablet = 13 }
            };
            captionGrid.Children.Add(captionLabel);
            cylinderGrid.Children.Add(captionGrid);

            return cylinderGrid;
        }

        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            throw new KeyNotFoundException($"Resource '{key}' not found.");
        }
    }
}
