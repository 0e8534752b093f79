/*
 * Builds the test page's whole visual tree in code rather than XAML, and is called first in the
 * page constructor. A two-row root grid holds a red header bar and, below it, a scrollable list of
 * four numbered test sections plus a hidden urea spray button. Colours, styles and the loader
 * template all come from application resources. Static helpers build each section, note and
 * button, and the button fields are kept so the click handlers can be wired here.
 */
using System;
using Acr.UserDialogs;
using BeldaRen.Controls;
using BeldaRen.Models;
using BeldaRen.Services;
using BeldaRen.Views;
using PCLStorage;
using Rg.Plugins.Popup.Extensions;
using Torronix.Apis.ProductCommunication.Scheduler.Parameters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace BeldaRen.View.TestRoutins.UreaSprayTest
{
    public partial class AlbonairTestPage : BasePage
    {
        private Label txtTitle;
        private Xamarin.Forms.ImageButton btn_exit;
        /// <summary>
        /// These button fields are assigned only inside InitializeComponent, so they stay null
        /// until the constructor has called it.
        /// </summary>
        private ButtonText BtnSCRSystenTestWithPriming;
        private ButtonText BtnSmallDosingTest;
        private ButtonText BtnBigDosingTest;
        private ButtonText BtnSCRSystemDrainTest;
        private ButtonText BtnUreaSprayTest;

        private void InitializeComponent()
        {
            BackgroundColor = (Color)GetResource("BgColor");
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            Title = "SCR System Test";
            ControlTemplate = (ControlTemplate)GetResource("DosingLoader");

            var root = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(Idiom(57, 64)) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // Header bar
            var header = new Grid
            {
                ColumnSpacing = 3,
                BackgroundColor = (Color)GetResource("RedColor"),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(45) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(10) }
                }
            };

            var backButton = new Xamarin.Forms.ImageButton
            {
                Source = "ic_back_arrow.png",
                Padding = new Thickness(10),
                BackgroundColor = (Color)GetResource("RedColor")
            };
            backButton.Clicked += BackClicked;
            header.Children.Add(backButton, 0, 0);

            txtTitle = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "SCR System Test",
                FontAttributes = FontAttributes.Bold,
                FontSize = Idiom(16, 18)
            };
            header.Children.Add(txtTitle, 1, 0);

            btn_exit = new Xamarin.Forms.ImageButton
            {
                Source = "ic_exit.png",
                Padding = new Thickness(6),
                BackgroundColor = (Color)GetResource("RedColor")
            };
            btn_exit.Clicked += BtnExitClicked;
            header.Children.Add(btn_exit, 2, 0);

            var userInfo = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0, 0, 5, 0),
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition()
                }
            };
            var userIdLabel = CreateInfoLabel(TextAlignment.End);
            userIdLabel.SetBinding(Label.TextProperty, "UserId");
            userInfo.Children.Add(userIdLabel, 0, 0);
            var chassisIdLabel = CreateInfoLabel(TextAlignment.Start);
            chassisIdLabel.SetBinding(Label.TextProperty, "ChessisId");
            userInfo.Children.Add(chassisIdLabel, 0, 1);
            header.Children.Add(userInfo, 3, 0);

            root.Children.Add(header, 0, 0);

            // Test list
            var content = new Grid
            {
                RowSpacing = 30,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(55) }
                }
            };

            var primingSection = CreateSectionGrid(2);
            primingSection.Children.Add(CreateHeading("1.  SCR Systen Test With Priming"), 0, 0);
            primingSection.Children.Add(CreateNoteGrid("This test will first empty the AdBlue hoses into catalytic coverter with blowout before it will fill up the hoses again.", null), 0, 1);
            BtnSCRSystenTestWithPriming = CreateStartButton("Start Test", BtnSCRSystenTestWithPriming_Clicked);
            primingSection.Children.Add(BtnSCRSystenTestWithPriming, 0, 2);
            content.Children.Add(primingSection, 0, 0);

            var smallDosingSection = CreateSectionGrid(3);
            smallDosingSection.Children.Add(CreateHeading("2. Small Dosing Test."), 0, 0);
            smallDosingSection.Children.Add(CreateNoteGrid("Start the test with container correctly positioned.", 2), 0, 1);
            smallDosingSection.Children.Add(CreateNoteGrid("Empty the container before the next test is performed", 2), 0, 2);
            BtnSmallDosingTest = CreateStartButton("Start Test", BtnSmallDosingTest_Clicked);
            smallDosingSection.Children.Add(BtnSmallDosingTest, 0, 3);
            content.Children.Add(smallDosingSection, 0, 1);

            var bigDosingSection = CreateSectionGrid(3);
            bigDosingSection.Children.Add(CreateHeading("3.  Big Dosing Test."), 0, 0);
            bigDosingSection.Children.Add(CreateNoteGrid("Start the test with container correctly positioned.", 2), 0, 1);
            bigDosingSection.Children.Add(CreateNoteGrid("Empty the container before the next test is performed", 2), 0, 2);
            BtnBigDosingTest = CreateStartButton("Start test", BtnBigDosingTest_Clicked);
            bigDosingSection.Children.Add(BtnBigDosingTest, 0, 3);
            content.Children.Add(bigDosingSection, 0, 2);

            var drainSection = CreateSectionGrid(2);
            drainSection.Children.Add(CreateHeading("4.  SCR System Drain Test."), 0, 0);
            drainSection.Children.Add(CreateNoteGrid("The system cannot be drained if there is no AdBlue in the hoses.", 2), 0, 1);
            BtnSCRSystemDrainTest = CreateStartButton("Start Test", BtnSCRSystemDrainTest_Clicked);
            drainSection.Children.Add(BtnSCRSystemDrainTest, 0, 2);
            content.Children.Add(drainSection, 0, 3);

            BtnUreaSprayTest = CreateStartButton("Urea Spray Test", BtnUreaSprayTest_Clicked);
            BtnUreaSprayTest.IsVisible = false;
            content.Children.Add(BtnUreaSprayTest, 0, 4);

            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Padding = new Thickness(10),
                Content = content
            };
            root.Children.Add(scrollView, 0, 1);

            Content = root;
        }

        /// <summary>
        /// Throws if the key is missing from the application resources, so every key used here must
        /// be defined there.
        /// </summary>
        private static object GetResource(string key)
        {
            return Xamarin.Forms.Application.Current.Resources[key];
        }

        /// <summary>
        /// The implicit conversion from OnIdiom picks the value for the current device idiom, so
        /// Idiom(57, 64) is 57 on a phone and 64 on a tablet.
        /// </summary>
        private static double Idiom(double phone, double tablet)
        {
            return new OnIdiom<double> { Phone = phone, Tablet = tablet };
        }

        /// <summary>
        /// The user ID row aligns to End and the chassis row to Start, so the two lines meet at the
        /// middle of the header instead of drifting apart.
        /// </summary>
        private static Label CreateInfoLabel(TextAlignment verticalAlignment)
        {
            return new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = verticalAlignment,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Idiom(12, 14)
            };
        }

        /// <summary>
        /// Adds autoRows + 1 auto-height rows and then one fixed-height row, so a section with two
        /// notes (autoRows 3) gets rows 0–3 for heading, notes and button, and a trailing empty row
        /// of 45 or 55.
        /// </summary>
        private static Grid CreateSectionGrid(int autoRows)
        {
            var grid = new Grid { RowSpacing = 7 };
            // The loop runs inclusive of autoRows, giving one more auto row than the argument;
            // callers pass the count of the last content row index.
            for (int i = 0; i <= autoRows; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            // This fixed row stays empty below the button and acts as spacing before the next
            // section.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Idiom(45, 55)) });
            return grid;
        }

        private static Label CreateHeading(string text)
        {
            // FontSize and FontAttributes are set as local values, so they take precedence over
            // any matching setters in labelStyleHS.
            return new Label
            {
                Text = text,
                Style = (Style)GetResource("labelStyleHS"),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };
        }

        /// <summary>
        /// A null columnSpacing leaves the grid's default spacing; the priming note is the only
        /// caller passing null.
        /// </summary>
        private static Grid CreateNoteGrid(string text, double? columnSpacing)
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(7) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            if (columnSpacing.HasValue)
            {
                grid.ColumnSpacing = columnSpacing.Value;
            }
            // The 7-wide first column holds the dash bullet, and aligning it to Start keeps it
            // beside the first line when the note text wraps.
            grid.Children.Add(new Label
            {
                Text = "-",
                Style = (Style)GetResource("labelStyleHS"),
                VerticalTextAlignment = TextAlignment.Start
            }, 0, 0);
            grid.Children.Add(new Label
            {
                Text = text,
                Style = (Style)GetResource("labelStyleHS")
            }, 1, 0);
            return grid;
        }

        private static ButtonText CreateStartButton(string text, EventHandler clicked)
        {
            // The given handler is attached to Clicked here, which is how each section's start
            // button reaches its test handler in the page's other partial file.
            var button = new ButtonText
            {
                Text = text,
                Style = (Style)GetResource("BlueBtnStyle")
            };
            button.Clicked += clicked;
            return button;
        }
    }
}
