/*
 * Plain data holder with no behavior; its fields carry bus statistics as doubles and unsigned
 * counters.
 */
namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    class BUSSTAT
    {
        public double dPercentBusLoad;
        public double dAvgBitTimeBetweenChars;
        public uint ulNumberOfChecksumErrors;
        public uint ulInQueueSize;
        public uint ulNumberOfMessages;
        public uint ulNumberOfCharacters;
    };

}
