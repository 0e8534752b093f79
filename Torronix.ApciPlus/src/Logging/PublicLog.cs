/*
 * Wraps one application logger, obtained from LogBroker by name when the instance is built, and
 * exposes it through Log.
 */
namespace Torronix.ApciPlus.Logging
{
    class PublicLog
    {
        private IApciLog applicationLog;

        public PublicLog(string name)
        {
            this.applicationLog = LogBroker.GetApplicationLogger(name);
        }

        public IApciLog Log
        {
            get
            {
                return this.applicationLog;
            }
        }
        
        public void DebugDebug(object debug)
        {
        }
        public void DebugDebug(string format, params object[] args)
        {
        }

    }
}
