// Stands in for the Android platform API (Android.Content.Context.StartActivity).
using System;

namespace Android.Content
{
    public partial class Context
    {
        /// <summary>
        /// There is no other screen to start here, so the request is printed.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("[Android] start activity: " + intent.Action);
        }
    }
}
