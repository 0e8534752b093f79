/*
 * Runs GdService.GetGdauthorDataForLocalFile on a new named thread, so the caller does not wait;
 * App.JwtToken is read when the thread runs, not when it is started.
 */
using System.Threading;

namespace BeldaRen.Services
{
    public static   class GdThread
    {
        public static void StartGDThread()
        {
            Thread gdThread = new Thread(() => { GdService.GetGdauthorDataForLocalFile(App.JwtToken); }) { Name = "GetGdauthorDataForLocalFile" };
            gdThread.Start();
            gdThread.IsBackground = true;
        }
    }
}
