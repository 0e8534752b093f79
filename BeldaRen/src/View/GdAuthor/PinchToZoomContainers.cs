using System;
using Xamarin.Forms;

namespace BeldaRen.Behaviors
{
    /// <summary>
    /// Holds one view and scales it with a pinch, keeping the pinched point in place and the view
    /// inside the container; it never shrinks below its normal size.
    /// </summary>
    public class PinchToZoomContainers : ContentView
    {
        private double currentScale = 1;
        private double startScale = 1;
        private double xOffset;
        private double yOffset;

        public PinchToZoomContainers()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(1, currentScale);

                // The pinch origin is given relative to the container; it is turned into a point
                // relative to the scaled content.
                double originX = (e.ScaleOrigin.X - (Content.X + xOffset) / Width) * (Width / (Content.Width * startScale));
                double originY = (e.ScaleOrigin.Y - (Content.Y + yOffset) / Height) * (Height / (Content.Height * startScale));

                double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (currentScale - 1)));
                Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (currentScale - 1)));
                Content.Scale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}
