/*
 * Settings of Tea2 parameter monitoring shared by its tasks. The class is partial so that the Tea2
 * parameter monitoring command can be added beside it.
 */
namespace Torronix.ApciPlus.Tea2
{
    public partial class ParameterMonitoring
    {
        /// <summary>
        /// The shortest time, in milliseconds, between two requests sent to the J1708/J1587 bus
        /// while monitoring, so that monitoring leaves the bus room for the nodes' own traffic.
        /// </summary>
        public const int MinimumTimeBetweenRequests = 100;
    }
}
