// Stands in for the Android platform API (Android.Content.Intent, Android.Content.ActivityFlags).
using System;

namespace Android.Content
{
    /// <summary>
    /// A request to start another screen, named by its action.
    /// </summary>
    public partial class Intent
    {
        public string Action { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }
}
