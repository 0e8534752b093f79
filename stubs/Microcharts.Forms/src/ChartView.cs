// Stands in for Microcharts.Forms' ChartView: a canvas view that draws its bound Chart.
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Microcharts.Forms
{
    public class ChartView : SKCanvasView
    {
        /// <summary>
        /// Only assigning a new Chart repaints; unlike Microcharts, changes inside the bound Chart
        /// don't.
        /// </summary>
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(
            nameof(Chart), typeof(Chart), typeof(ChartView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ChartView)bindable).InvalidateSurface());

        public ChartView()
        {
            BackgroundColor = Color.Transparent;
            PaintSurface += (sender, e) => Chart?.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);
        }

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }
    }
}
