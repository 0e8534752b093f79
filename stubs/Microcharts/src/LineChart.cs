// Stands in for Microcharts' LineChart: entries drawn as points joined by a line, with their labels.
using System;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public class LineChart : Chart
    {
        /// <summary>
        /// These are fixed here, whereas Microcharts' LineChart exposes LineSize (default 3) and
        /// PointSize (default 14) as settable properties.
        /// </summary>
        const float LineSize = 3;
        const float PointSize = 14;

        public LineMode LineMode { get; set; } = LineMode.Spline;

        public PointMode PointMode { get; set; } = PointMode.Circle;

        public Orientation LabelOrientation { get; set; } = Orientation.Horizontal;

        /// <summary>
        /// Values run from the lower of 0 and the smallest entry at the bottom to the higher of 0
        /// and the largest entry at the top. Each entry gets an equal column; its label sits under
        /// the plot (turned upright when LabelOrientation is Vertical), its value label above its point.
        /// </summary>
        public override void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(SKColors.White);
            var entries = Entries?.ToList();
            if (entries == null || entries.Count == 0)
            {
                return;
            }

            var min = Math.Min(0, entries.Min(e => e.Value));
            var max = Math.Max(0, entries.Max(e => e.Value));
            var range = max - min == 0 ? 1 : max - min;

            using (var textPaint = new SKPaint { IsAntialias = true, TextSize = LabelTextSize })
            {
                var footer = LabelOrientation == Orientation.Vertical
                    ? entries.Max(e => textPaint.MeasureText(e.Label ?? string.Empty))
                    : LabelTextSize;
                var top = Margin + LabelTextSize + PointSize;
                var bottom = height - Margin - footer - Margin;
                var columnWidth = (width - 2 * Margin) / entries.Count;
                var points = entries
                    .Select((e, i) => new SKPoint(Margin + columnWidth * (i + 0.5f), top + (max - e.Value) / range * (bottom - top)))
                    .ToArray();

                using (var path = new SKPath())
                using (var linePaint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = LineSize, IsAntialias = true, Color = entries[0].Color })
                {
                    path.MoveTo(points[0]);
                    for (int i = 1; i < points.Length; i++)
                    {
                        if (LineMode == LineMode.Spline)
                        {
                            var middle = (points[i - 1].X + points[i].X) / 2;
                            path.CubicTo(new SKPoint(middle, points[i - 1].Y), new SKPoint(middle, points[i].Y), points[i]);
                        }
                        else
                        {
                            path.LineTo(points[i]);
                        }
                    }

                    canvas.DrawPath(path, linePaint);
                }

                for (int i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    var point = points[i];
                    if (PointMode == PointMode.Circle)
                    {
                        using (var pointPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = entry.Color })
                        {
                            canvas.DrawCircle(point, PointSize / 2, pointPaint);
                        }
                    }

                    if (!string.IsNullOrEmpty(entry.ValueLabel))
                    {
                        textPaint.Color = entry.ValueLabelColor;
                        textPaint.TextAlign = SKTextAlign.Center;
                        canvas.DrawText(entry.ValueLabel, point.X, point.Y - PointSize, textPaint);
                    }

                    if (!string.IsNullOrEmpty(entry.Label))
                    {
                        textPaint.Color = SKColors.Gray;
                        if (LabelOrientation == Orientation.Vertical)
                        {
                            textPaint.TextAlign = SKTextAlign.Left;
                            canvas.Save();
                            canvas.RotateDegrees(-90, point.X, height - Margin);
                            canvas.DrawText(entry.Label, point.X, height - Margin + LabelTextSize / 3, textPaint);
                            canvas.Restore();
                        }
                        else
                        {
                            textPaint.TextAlign = SKTextAlign.Center;
                            canvas.DrawText(entry.Label, point.X, height - Margin, textPaint);
                        }
                    }
                }
            }
        }
    }
}
