/*
 * Forwards info, error and warning messages to the Android system log, all under the one tag given
 * at construction.
 */
using Android.Util;

namespace Torronix.Vocom2Rp1210Client
{
	public class AndroidDebugLog : IDebugLog
	{
		private string tag;

		public AndroidDebugLog(string tag)
		{
			this.tag = tag;
		}
			
		public void Info (string msg) {
			Log.Info (tag, msg);
		}

		public void Error (string msg) {
			Log.Error (tag, msg);
		}

		public void Warn (string msg) {
			Log.Warn (tag, msg);
		}
    }
}
