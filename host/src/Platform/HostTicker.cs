// Stands in for Xamarin.Forms.Platform.Android's animation ticker (the display's frame clock).
using System.Threading;
using Xamarin.Forms.Internals;

namespace BeldaRen.Host.Platform
{
    /// <summary>
    /// Drives Xamarin.Forms animations at 60 frames a second on the UI thread.
    /// </summary>
    public class HostTicker : Ticker
    {
        const int FrameMilliseconds = 16;

        readonly MainThread mainThread;
        Timer timer;

        public HostTicker(MainThread mainThread)
        {
            this.mainThread = mainThread;
        }

        protected override void EnableTimer()
        {
            timer = new Timer(_ => mainThread.BeginInvokeTick(() => SendSignals()), null, FrameMilliseconds, FrameMilliseconds);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
