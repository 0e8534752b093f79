/*
 * Time monitor with indexed, nameable measurements. It can extend its points and measurements,
 * start, stop and reset, name index ranges and find a name's measurement and range. It reads
 * per-index count, total, mean, minimum and maximum values and times, and Clock and Add act on
 * given indexes.
 */
namespace Torronix.ApciPlus.Utilities
{
	public interface ITimeMonitor
	{
		string Caption { get; }
		int MeasurementCount { get; }
		int NoOfPoints { get; }
		int NoOfMeasurements { get; }
		bool IsOn { get; }

		void Extend(int noOfPoints, int noOfMeasurements);

		void Start();
		void Stop();
		void Reset();

		string Name(int index);
		void SetName(int index, string name);
		void SetName(int index, string name, int start, int end);
		bool Find(string name, ref int measurementIndex, ref int startIndex, ref int endIndex);
		
		long Count(int index);
		long Total(int index);
		long TotalTime(int index);
		long Mean(int index);
		long MeanTime(int index);
		long Min(int index);
		long MinTime(int index);
		long Max(int index);
		long MaxTime(int index);

		void Clock(int index);
		long Add(int measurementIndex, int startIndex, int endIndex);
	}
}
