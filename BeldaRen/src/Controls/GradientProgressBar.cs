/*
 * Draws a progress bar with SkiaSharp. Every bindable property is registered with Repaint, which
 * invalidates the surface, and the PaintSurface handler then redraws the whole bar from the
 * current property values. Drawing works in pixels, so device-independent sizes such as the corner
 * radius and font size are multiplied by the ratio of pixel width to view width. The background,
 * the gradient fill and the caption are painted in that order, each over the one before.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace BeldaRen.Controls
{
    /// <summary>
    /// A rounded bar filled with a gradient up to Percentage (0 to 1), with the voltage text and
    /// its unit written at its left. The text takes TextColor where it stands on the filled part
    /// and AlternativeTextColor where the bar behind it is still empty.
    /// </summary>
    public class GradientProgressBar : SKCanvasView
    {
        /// <summary>
        /// The float properties default to 0, except FontSize, which defaults to 14; the colours
        /// default to Color.Default and the texts to empty strings.
        /// </summary>
        public static readonly BindableProperty PercentageProperty = BindableProperty.Create(nameof(Percentage), typeof(float), typeof(GradientProgressBar), 0f, propertyChanged: Repaint);
        public static readonly BindableProperty GradientStartColorProperty = BindableProperty.Create(nameof(GradientStartColor), typeof(Color), typeof(GradientProgressBar), Color.Default, propertyChanged: Repaint);
        public static readonly BindableProperty GradientEndColorProperty = BindableProperty.Create(nameof(GradientEndColor), typeof(Color), typeof(GradientProgressBar), Color.Default, propertyChanged: Repaint);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(GradientProgressBar), Color.Default, propertyChanged: Repaint);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(GradientProgressBar), Color.Default, propertyChanged: Repaint);
        public static readonly BindableProperty AlternativeTextColorProperty = BindableProperty.Create(nameof(AlternativeTextColor), typeof(Color), typeof(GradientProgressBar), Color.Default, propertyChanged: Repaint);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(GradientProgressBar), 0f, propertyChanged: Repaint);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(float), typeof(GradientProgressBar), 14f, propertyChanged: Repaint);
        public static readonly BindableProperty VoltageTextProperty = BindableProperty.Create(nameof(VoltageText), typeof(string), typeof(GradientProgressBar), string.Empty, propertyChanged: Repaint);
        public static readonly BindableProperty UnitProperty = BindableProperty.Create(nameof(Unit), typeof(string), typeof(GradientProgressBar), string.Empty, propertyChanged: Repaint);

        public GradientProgressBar()
        {
            // OnPaint runs each time the surface is invalidated, including by Repaint.
            PaintSurface += OnPaint;
        }

        public float Percentage
        {
            get { return (float)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        public Color GradientStartColor
        {
            get { return (Color)GetValue(GradientStartColorProperty); }
            set { SetValue(GradientStartColorProperty, value); }
        }

        public Color GradientEndColor
        {
            get { return (Color)GetValue(GradientEndColorProperty); }
            set { SetValue(GradientEndColorProperty, value); }
        }

        public Color BarBackgroundColor
        {
            get { return (Color)GetValue(BarBackgroundColorProperty); }
            set { SetValue(BarBackgroundColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color AlternativeTextColor
        {
            get { return (Color)GetValue(AlternativeTextColorProperty); }
            set { SetValue(AlternativeTextColorProperty, value); }
        }

        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public float FontSize
        {
            get { return (float)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public string VoltageText
        {
            get { return (string)GetValue(VoltageTextProperty); }
            set { SetValue(VoltageTextProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>
        /// Every property shares this handler, so any change, even to the caption text alone,
        /// repaints the whole bar.
        /// </summary>
        private static void Repaint(BindableObject bindable, object oldValue, object newValue)
        {
            ((GradientProgressBar)bindable).InvalidateSurface();
        }

        private void OnPaint(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            // Clear with no colour leaves the surface transparent, so the corners outside the
            // rounded background stay see-through.
            canvas.Clear();

            float width = e.Info.Width;
            float height = e.Info.Height;
            // Example: a view 200 units wide drawn on 600 pixels gives a scale of 3, so a
            // CornerRadius of 8 becomes 24 pixels. While Width is not positive, the scale falls
            // back to 1.
            float scale = Width > 0 ? width / (float)Width : 1;
            float radius = CornerRadius * scale;
            // Percentage is clamped to the range 0 to 1. On 600 pixels, 0.5 fills 300, 1.4 fills
            // 600 and -0.2 fills nothing.
            float filled = width * System.Math.Max(0, System.Math.Min(1, Percentage));

            using (var background = new SKPaint { IsAntialias = true, Color = BarBackgroundColor.ToSKColor() })
            {
                canvas.DrawRoundRect(new SKRect(0, 0, width, height), radius, radius, background);
            }

            // When nothing is filled, the gradient layer is skipped entirely.
            if (filled > 0)
            {
                using (var bar = new SKPaint { IsAntialias = true })
                {
                    // The gradient spans the full width, not just the filled part, so at 0.5 the
                    // fill only reaches the colour halfway between the start and end colours.
                    bar.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(width, 0),
                        new[] { GradientStartColor.ToSKColor(), GradientEndColor.ToSKColor() }, null, SKShaderTileMode.Clamp);
                    canvas.DrawRoundRect(new SKRect(0, 0, filled, height), radius, radius, bar);
                }
            }

            using (var text = new SKPaint { IsAntialias = true, TextSize = FontSize * scale })
            {
                // With an empty VoltageText, the caption still starts with the space that stands
                // before the unit.
                string caption = VoltageText + " " + Unit;
                // The caption starts 4 scaled units past the corner radius, so it clears the
                // rounded edge.
                float left = radius + 4 * scale;
                float textWidth = text.MeasureText(caption);
                // One colour is chosen for the whole caption: TextColor only when the fill reaches
                // past the caption's right end. Example: with left at 28 and a caption 100 pixels
                // wide, at least 128 pixels must be filled; at 127 the whole caption uses
                // AlternativeTextColor.
                text.Color = filled >= left + textWidth ? TextColor.ToSKColor() : AlternativeTextColor.ToSKColor();
                // The baseline is placed so that glyphs about 0.7 of the text size tall sit
                // centred in the bar's height.
                canvas.DrawText(caption, left, (height + text.TextSize * 0.7f) / 2, text);
            }
        }
    }
}
