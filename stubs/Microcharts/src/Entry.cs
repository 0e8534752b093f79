// Stands in for Microcharts' Entry, the earlier name of ChartEntry.
namespace Microcharts
{
    public class Entry : ChartEntry
    {
        public Entry(float value)
            : base(value)
        {
        }
    }
}
