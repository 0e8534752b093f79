/*
 * Stores the Android context and installs the Droid network factory, so Init should run before
 * code that reads AndroidContext or uses that factory.
 */
using Android.Content;
using Torronix.Vocom2Rp1210Client;
using Torronix.Vocom2Rp1210Client.Droid;

namespace Torronix.ApciPlus
{
    public static class ApciPlus
    {
        public static void Init(Context context)
        {
            AndroidContext = context;
            Vocom2Rp1210Client.Architecture.NetFactory = new Vocom2Rp1210Client.Droid.NetFactory();
        }


        public static Context AndroidContext { get; set; }
    }
}
