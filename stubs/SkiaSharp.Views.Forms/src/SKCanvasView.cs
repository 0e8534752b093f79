// Stands in for SkiaSharp.Views.Forms' SKCanvasView: a Forms view whose content is painted through SkiaSharp.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Paints the view now: a surface of the view's size in pixels is handed to PaintSurface.
        /// A view that has not been laid out takes its requested size, else that of the nearest
        /// sized parent, else the screen's. A view with no size is not painted.
        /// </summary>
        public void InvalidateSurface()
        {
            var scale = ScalingFactor();
            var width = (int)Math.Ceiling(Extent(v => v.Width, v => v.WidthRequest, s => s.Width) * scale);
            var height = (int)Math.Ceiling(Extent(v => v.Height, v => v.HeightRequest, s => s.Height) * scale);
            if (width <= 0 || height <= 0)
            {
                return;
            }

            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        double Extent(Func<VisualElement, double> laidOut, Func<VisualElement, double> requested, Func<Size, double> screen)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual)
                {
                    if (laidOut(visual) > 0)
                    {
                        return laidOut(visual);
                    }

                    if (requested(visual) > 0)
                    {
                        return requested(visual);
                    }
                }
            }

            var info = PlatformDeviceInfo();
            return info == null ? 0 : screen(info.ScaledScreenSize);
        }

        static double ScalingFactor()
        {
            var info = PlatformDeviceInfo();
            return info == null || info.ScalingFactor <= 0 ? 1 : info.ScalingFactor;
        }

        static DeviceInfo PlatformDeviceInfo()
        {
            try
            {
                return Device.Info;
            }
            catch (InvalidOperationException)
            {
                // The platform has not set Device.Info (Forms.Init has not run).
                return null;
            }
        }
    }
}
