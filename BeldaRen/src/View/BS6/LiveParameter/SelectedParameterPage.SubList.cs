/*
 * Builds the row layout for a sub-list and defines the items it shows. Each row is a four-column
 * grid of labels bound by name to the index, dtc_ftb, numerator and denominator properties of
 * SubListModel, whose setters raise change notices so bound labels refresh. The remaining classes
 * are plain data holders nested as P1UFO_Model, then a list of MainStruct, then Value5, then four
 * same-shaped parts.
 */
using System.Collections.Generic;
using BeldaRen.Views;
using Xamarin.Forms;
namespace BeldaRen.View.BS6.LiveParameter
{
    public partial class SelectedParameterPage : BasePage
    {
        /// <summary>
        /// Each call builds a new Grid. The first column is fixed at 60 units, and the other three
        /// share the remaining width equally.
        /// </summary>
        private object LoadSubListItemTemplate()
        {
            Grid grid = new Grid { RowSpacing = 10, ColumnDefinitions = { new ColumnDefinition() { Width = new GridLength(60) }, new ColumnDefinition(), new ColumnDefinition(), new ColumnDefinition() } };

            Label indexLabel = new Label { Style = (Style)Application.Current.Resources["labelStyleHS"] };
            // The binding path must match the SubListModel property name exactly, or the label
            // stays blank.
            indexLabel.SetBinding(Label.TextProperty, new Binding("index", BindingMode.TwoWay));
            // Children.Add takes the column and then the row, so every label sits in row 0, in
            // columns 0 to 3.
            grid.Children.Add(indexLabel, 0, 0);

            Label dtcFtbLabel = new Label { Style = (Style)Application.Current.Resources["labelStyleHS"] };
            dtcFtbLabel.SetBinding(Label.TextProperty, new Binding("dtc_ftb", BindingMode.TwoWay));
            grid.Children.Add(dtcFtbLabel, 1, 0);

            Label numeratorLabel = new Label { Style = (Style)Application.Current.Resources["labelStyleHS"] };
            numeratorLabel.SetBinding(Label.TextProperty, new Binding("numerator", BindingMode.TwoWay));
            grid.Children.Add(numeratorLabel, 2, 0);

            Label denominatorLabel = new Label { Style = (Style)Application.Current.Resources["labelStyleHS"] };
            denominatorLabel.SetBinding(Label.TextProperty, new Binding("denominator", BindingMode.TwoWay));
            grid.Children.Add(denominatorLabel, 3, 0);

            return grid;
        }
    }
    public class SubListModel : ViewModels.BaseViewModel
    {
        private int _index;
        /// <summary>
        /// This is an int, so the binding shows its text form.
        /// </summary>
        public int index
        {
            get { return _index; }
            // The setter raises the notice on every assignment, even when the value is unchanged.
            set { _index = value; this.OnPropertyChanged("index"); }
        }

        private string _denominator;
        public string denominator
        {
            get { return _denominator; }
            set { _denominator = value; this.OnPropertyChanged("denominator"); }
        }

        private string _dtc_ftb;
        public string dtc_ftb
        {
            get { return _dtc_ftb; }
            set { _dtc_ftb = value; this.OnPropertyChanged("dtc_ftb"); }
        }

        private string _numerator;
        public string numerator
        {
            get { return _numerator; }
            set { _numerator = value; this.OnPropertyChanged("numerator"); }
        }
    }
	/// <summary>
	/// Denominator, DTC, FTB and Numerator have the same members: an int value plus two unit
	/// strings.
	/// </summary>
	public class Denominator
	{
		public int Value { get; set; }
		public string Unit { get; set; }
		public string UnitGlobalDataRef { get; set; }
	}

	public class DTC
	{
		public int Value { get; set; }
		public string Unit { get; set; }
		public string UnitGlobalDataRef { get; set; }
	}

	public class FTB
	{
		public int Value { get; set; }
		public string Unit { get; set; }
		public string UnitGlobalDataRef { get; set; }
	}

	public class Numerator
	{
		public int Value { get; set; }
		public string Unit { get; set; }
		public string UnitGlobalDataRef { get; set; }
	}

	/// <summary>
	/// Groups one instance of each of those four parts.
	/// </summary>
	public class Value5
	{
		public Denominator Denominator { get; set; }
		public DTC DTC { get; set; }
		public FTB FTB { get; set; }
		public Numerator Numerator { get; set; }
	}

	public class MainStruct
	{
		public Value5 Value { get; set; }
	}

	public class P1UFO_Model
	{
		public List<MainStruct> Value { get; set; }
	}
}
