using System;

namespace Torronix.ApciPlus.Utilities
{
  /// <summary>
  /// Collects time points and measurements between pairs of them. Clock stores the current
  /// stopwatch tick count for a point; Add takes the ticks between two points and adds them to a
  /// measurement's count, total, minimum and maximum. The ...Time values are in microseconds.
  /// Nothing is recorded by callers until Start switches the monitor on.
  /// </summary>
  public class TimeMonitor : ITimeMonitor
  {
    private readonly object sync = new object();
    private readonly Stopwatch stopwatch = new Stopwatch();
    private long[] points;
    private Measurement[] measurements;

    private class Measurement
    {
      internal string Name = "";
      internal int Start = -1;
      internal int End = -1;
      internal long Count;
      internal long Total;
      internal long Min = long.MaxValue;
      internal long Max = long.MinValue;
    }

    public TimeMonitor(int noOfPoints, int noOfMeasurements, string caption)
    {
      Caption = caption;
      points = new long[0];
      measurements = new Measurement[0];
      Extend(noOfPoints, noOfMeasurements);
    }

    public string Caption { get; private set; }

    /// <summary>
    /// The number of measurements taken so far, summed over all measurement slots.
    /// </summary>
    public int MeasurementCount
    {
      get
      {
        lock (sync)
        {
          long count = 0;
          foreach (var measurement in measurements)
            count += measurement.Count;
          return (int)count;
        }
      }
    }

    public int NoOfPoints
    {
      get { lock (sync) return points.Length; }
    }

    public int NoOfMeasurements
    {
      get { lock (sync) return measurements.Length; }
    }

    public bool IsOn { get; private set; }

    /// <summary>
    /// Adds noOfPoints points and noOfMeasurements measurements after the existing ones.
    /// </summary>
    public void Extend(int noOfPoints, int noOfMeasurements)
    {
      lock (sync)
      {
        Array.Resize(ref points, points.Length + noOfPoints);
        int oldLength = measurements.Length;
        Array.Resize(ref measurements, oldLength + noOfMeasurements);
        for (int i = oldLength; i < measurements.Length; i++)
          measurements[i] = new Measurement();
      }
    }

    public void Start()
    {
      IsOn = true;
    }

    public void Stop()
    {
      IsOn = false;
    }

    /// <summary>
    /// Clears the points and every measurement's statistics; names and point pairs stay.
    /// </summary>
    public void Reset()
    {
      lock (sync)
      {
        Array.Clear(points, 0, points.Length);
        foreach (var measurement in measurements)
        {
          measurement.Count = 0;
          measurement.Total = 0;
          measurement.Min = long.MaxValue;
          measurement.Max = long.MinValue;
        }
      }
    }

    public string Name(int index)
    {
      lock (sync) return measurements[index].Name;
    }

    public void SetName(int index, string name)
    {
      lock (sync) measurements[index].Name = name;
    }

    public void SetName(int index, string name, int start, int end)
    {
      lock (sync)
      {
        measurements[index].Name = name;
        measurements[index].Start = start;
        measurements[index].End = end;
      }
    }

    public bool Find(string name, ref int measurementIndex, ref int startIndex, ref int endIndex)
    {
      lock (sync)
      {
        for (int i = 0; i < measurements.Length; i++)
        {
          if (measurements[i].Name == name)
          {
            measurementIndex = i;
            startIndex = measurements[i].Start;
            endIndex = measurements[i].End;
            return true;
          }
        }
        return false;
      }
    }

    public long Count(int index)
    {
      lock (sync) return measurements[index].Count;
    }

    /// <summary>
    /// The sum of all durations of the measurement, in stopwatch ticks.
    /// </summary>
    public long Total(int index)
    {
      lock (sync) return measurements[index].Total;
    }

    public long TotalTime(int index)
    {
      return stopwatch.TicksToUs(Total(index));
    }

    /// <summary>
    /// The mean duration in ticks; zero while nothing has been measured.
    /// </summary>
    public long Mean(int index)
    {
      lock (sync)
      {
        var measurement = measurements[index];
        return measurement.Count == 0 ? 0 : measurement.Total / measurement.Count;
      }
    }

    public long MeanTime(int index)
    {
      return stopwatch.TicksToUs(Mean(index));
    }

    /// <summary>
    /// The shortest duration in ticks; zero while nothing has been measured.
    /// </summary>
    public long Min(int index)
    {
      lock (sync)
      {
        var measurement = measurements[index];
        return measurement.Count == 0 ? 0 : measurement.Min;
      }
    }

    public long MinTime(int index)
    {
      return stopwatch.TicksToUs(Min(index));
    }

    /// <summary>
    /// The longest duration in ticks; zero while nothing has been measured.
    /// </summary>
    public long Max(int index)
    {
      lock (sync)
      {
        var measurement = measurements[index];
        return measurement.Count == 0 ? 0 : measurement.Max;
      }
    }

    public long MaxTime(int index)
    {
      return stopwatch.TicksToUs(Max(index));
    }

    public void Clock(int index)
    {
      long now = Stopwatch.AbsoluteTicks;
      lock (sync) points[index] = now;
    }

    public long Add(int measurementIndex, int startIndex, int endIndex)
    {
      lock (sync)
      {
        long duration = points[endIndex] - points[startIndex];
        var measurement = measurements[measurementIndex];
        measurement.Count++;
        measurement.Total += duration;
        measurement.Min = Math.Min(measurement.Min, duration);
        measurement.Max = Math.Max(measurement.Max, duration);
        return duration;
      }
    }
  }
}
