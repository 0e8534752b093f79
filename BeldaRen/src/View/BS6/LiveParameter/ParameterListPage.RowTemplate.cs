/*
 * Builds the item template for the parameter list: each row is a three-column grid showing an
 * item's code and short name, plus a checkbox for its selection state. Column widths depend on the
 * device idiom, and styles are looked up in the page's resources first, then in the application's.
 */
namespace BeldaRen.View.BS6.LiveParameter
{
	using Plugin.Connectivity;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using BeldaRen.Views;
	using BeldaRen.Common;
	using BeldaRen.Services;
	using BeldaRen.Services.CaptionService;
	using BeldaRen.Common.MVP;
	using BeldaRen.Common.ViewModel;
	using BeldaRen.Model.Language;
	using BeldaRen.Model.ServiceRequest.Common;
	using BeldaRen.Services.UploadDownload;
	using BeldaRen.Services.Caption;
	using BeldaRen.Services.Popup;
	using BeldaRen.Services.Configuration;
	using BeldaRen.Model;
	using BeldaRen.Services.ConsolidatedOTADataBL;
	using BeldaRen.Model.LiveParameter;
	using BeldaRen.Model.GetCampaignsViewModel;
	using BeldaRen.Model.GetHeaders_ParameterDataModel;
	using BeldaRen.Model.CVNRequest;
	using BeldaRen.Services.UploadDownload.Events;
	using BeldaRen.Services.Moq;
	using BeldaRen.Services.Logging;
	using BeldaRen.Services.PreparingState;
	using BeldaRen.Model.UpdateParameter;
	using BeldaRen.Services.Http;
	using BeldaRen.Services.UploadDownload.Events.BS6;
	using BeldaRen.Services.VehicleCommunication;
	using BeldaRen.Services.StatusUpdate;
	using BeldaRen.Content;
	using BeldaRen.Services.Caption.BS6;
	using BeldaRen.Services.VCIConnectivity;
	using BeldaRen.Services.VCIConnectivity.BS6;
	using BeldaRen.Converters;
	using BeldaRen.Model.Logging;
	using BeldaRen.Services.LiveParameter;
	using BeldaRen.Services.Reporting;
	using BeldaRen.Model.ConfigFileParser;
	using BeldaRen.Services.VehicleDataBL.BS6;
	using BeldaRen.Services.Http.BS6;
	using BeldaRen.Services.Configuration.BS6;
	using Xamarin.Essentials;
	using BeldaRen.Services.FaultPreliminaryCheck;
	using BeldaRen.Services.ReprogrammingServiceBL.BS6;
	using BeldaRen.Services.UploadDownload.BS6;
	using BeldaRen.Services.Logging.BS6;


	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ParameterListPage : BasePage
	{
		private DataTemplate CreateParameterItemTemplate()
		{
			// The factory lambda runs once per created cell, so every row gets its own grid and
			// controls. The bindings resolve against each item's "code", "short_name" and
			// "IsSelected" properties.
			return new DataTemplate(() =>
			{
				var rowGrid = new Grid
				{
					RowSpacing = 2,
					Margin = new Thickness(0, 8, 0, 8)
				};
				// The outer columns get fixed widths and the middle column takes whatever is left.
				// On a tablet that is 70 and 35 units, and on a phone 65 and 30.
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GetIdiomWidth(70, 65) });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GetIdiomWidth(35, 30) });

				var codeGrid = new Grid();
				Grid.SetColumn(codeGrid, 0);
				var codeLabel = new Label();
				codeLabel.SetBinding(Label.TextProperty, "code");
				codeLabel.Style = FindStyle("labelStyleHS");
				codeGrid.Children.Add(codeLabel);
				rowGrid.Children.Add(codeGrid);

				var shortNameLabel = new Label();
				Grid.SetColumn(shortNameLabel, 1);
				shortNameLabel.SetBinding(Label.TextProperty, "short_name");
				shortNameLabel.Style = FindStyle("labelStyleHS");
				rowGrid.Children.Add(shortNameLabel);

				var selectCheckBox = new CheckBox();
				Grid.SetColumn(selectCheckBox, 2);
				selectCheckBox.Style = FindStyle("CheckBoxStyle");
				selectCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
				rowGrid.Children.Add(selectCheckBox);

				return new ViewCell { View = rowGrid };
			});
		}

		/// <summary>
		/// Returns an absolute width for tablets and phones. Any other idiom gets Star instead, so
		/// on a desktop all three row columns share the width equally.
		/// </summary>
		private static GridLength GetIdiomWidth(double tabletWidth, double phoneWidth)
		{
			switch (Device.Idiom)
			{
				case TargetIdiom.Tablet:
					return new GridLength(tabletWidth);
				case TargetIdiom.Phone:
					return new GridLength(phoneWidth);
				default:
					return GridLength.Star;
			}
		}

		/// <summary>
		/// A key found in the page's own dictionary wins over the application-level one. When the
		/// page has no match, the application indexer throws if the key is absent, and either cast
		/// throws if the value is not a Style.
		/// </summary>
		private Style FindStyle(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object value))
			{
				return (Style)value;
			}
			return (Style)Application.Current.Resources[key];
		}
	}
}
