// Stands in for Microcharts' Chart: the entries and spacing every chart draws with.
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }

        public float Margin { get; set; } = 20;

        public float LabelTextSize { get; set; } = 16;

        public bool IsAnimated { get; set; } = true;

        /// <summary>
        /// Draws the whole chart on a canvas of the given size in pixels.
        /// </summary>
        public abstract void Draw(SKCanvas canvas, int width, int height);
    }
}
