using System;
using System.Threading;

namespace Torronix.ApciPlus.Utilities
{
  /// <summary>
  /// A high accuracy stopwatch based on system tick counts.
  /// </summary>
  public class Stopwatch
  {
    public enum TimeUnit
    {
      Unit_s,
      Unit_100ms,
      Unit_10ms,
      Unit_ms,
      Unit_100us,
      Unit_10us,
      Unit_us,
      Unit_100ns,
      Unit_10ns,
      Unit_ns
    }

    /// <summary>
    /// The default parts of second.
    /// </summary>
    private const long DefaultPartsOfSecond = 10000000L; //10 MHz

    /// <summary>
    /// The stopwatch frequency.
    /// </summary>
    private long frequency = 0;

    /// <summary>
    /// The parts of second.
    /// </summary>
    private long partsOfSecond = DefaultPartsOfSecond;

    /// <summary>
    /// The stopwatch start time.
    /// </summary>
    private long start = 0;

    /// <summary>
    /// Initializes a new instance of the Stopwatch class.
    /// </summary>
    public Stopwatch()
    {
      Initialize();
    }

    /// <param name="unit">
    /// Desired Stopwatch resolution.
    /// </param>
    public Stopwatch(TimeUnit unit)
    {
      partsOfSecond = 1;
      for (int i = 0; i < (int)unit; i++)
        partsOfSecond *= 10;
      Initialize();
    }

    /// <param name="partsOfSecond">
    /// Desired Stopwatch resolution.
    /// </param>
    public Stopwatch(long partsOfSecond)
    {
      this.partsOfSecond = partsOfSecond;
      Initialize();
    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    private void Initialize()
    {
      frequency = Stopwatch.TicksPerSecond;
      ResetTicks();
      ResetTime();
      var dummy = AbsoluteTicks;
      dummy = Ticks;
      dummy = Time;
      dummy = TimePerTick;
      dummy = PartsOfSecond;
    }

    /// <summary>
    /// Resets the stopwatch ticks counter and returns the previous tick value. This also resets the timer counter since the new tick counter is multiplied with the time factor to get the time.
    /// </summary>
    /// <returns>
    /// The tick value before reset ticks was called.
    /// </returns>
    public long ResetTicks()
    {
      long now = AbsoluteTicks;
      long oldTicks = now - start;
      start = now;
      return oldTicks;
    }

    /// <summary>
    /// Resets the stopwatch time counter and returns the previous time value. The current tick value is reset.
    /// </summary>
    /// <returns>
    /// The time value before reset time was called.
    /// </returns>
    public long ResetTime()
    {
      long now = AbsoluteTicks;
      long oldTicks = now - start;
      long oldTime = GetTime(oldTicks);
      start = now;
      return oldTime;
    }

    /// <summary>
    /// Gets the absolute ticks. The number of ticks may change at any rate. Maybe thousands or millions of ticks each second, depending on the timer hardware. This value should never be used directly. Use the Ticks property instead.
    /// </summary>
    /// <value>The absolute ticks.</value>
    public static long AbsoluteTicks => ToDefaultTicks(System.Diagnostics.Stopwatch.GetTimestamp());

    /// <summary>
    /// Converts a monotonic timestamp to ticks of DefaultPartsOfSecond per second.
    /// </summary>
    private static long ToDefaultTicks(long timestamp)
    {
      long freq = System.Diagnostics.Stopwatch.Frequency;
      return (timestamp / freq) * DefaultPartsOfSecond + (timestamp % freq) * DefaultPartsOfSecond / freq;
    }

    /// <summary>
    /// A busy loop that continue until a certain number of ticks has passed.
    /// </summary>
    /// <param name="ticks">The desired ticks count.</param>
    public static void BusyTicks(long ticks)
    {
      long start = Stopwatch.AbsoluteTicks;
      long time = 0;
      time = Stopwatch.AbsoluteTicks - start;
      while (time < ticks)
      {
        long wait = (1000000L * time) / Stopwatch.TicksPerSecond;
        if (wait > 10L) // Only wait when something substantial
        {
          Thread.SpinWait((int)(100L * wait)); // Do some real work
        }

        // update time
        time = Stopwatch.AbsoluteTicks - start;
      }
    }

    /// <summary>
    /// A high accuracy sleep without giving up time to schedule
    /// </summary>
    /// <param name="unit">Desired Stopwatch resolution.</param>
    /// <param name="time">The desired sleep time.</param>
    public static void BusyTime(TimeUnit unit, long time)
    {
      Stopwatch sw = new Stopwatch(unit);
      sw.BusyTime(time);
    }

    /// <summary>
    /// A high accuracy sleep without giving up time to schedule.
    /// </summary>
    /// <param name="time">The desired sleep time.</param>
    public void BusyTime(long time)
    {
      BusyTicks(frequency * time / partsOfSecond);
    }

    /// <summary>
    /// Gets the number of stopwatch ticks that has passed since the last time reset ticks was called.
    /// </summary>
    /// <value>The ticks.</value>
    public long Ticks => Stopwatch.AbsoluteTicks - start;

    /// <summary>
    /// Gets the time that has passed since the last time reset time was called. The time value is the Ticks property multiplied with the TimePerTick value.
    /// </summary>
    /// <value>The time.</value>
    public long Time => GetTime(Ticks);

    /// <summary>
    /// Gets the ticks per second. The AbsoluteTick value will be incremented Ticks Per Second times during one second. Whicj is constant.
    /// </summary>
    /// <value>The ticks per second.</value>
    public static long TicksPerSecond => DefaultPartsOfSecond;

    /// <summary>
    /// Gets the time per tick. This value is constant for this instance and is calculated as PartsOfSecond / TicksPerSecond.
    /// </summary>
    /// <value>The time per tick.</value>
    public long TimePerTick => partsOfSecond / frequency;

    /// <summary>
    /// Gets the time.
    /// </summary>
    /// <returns>The time.</returns>
    /// <param name="ticks">Ticks.</param>
    public long GetTime(long ticks)
    {
      long local = 1L;
      for (; (local < partsOfSecond) && (ticks < (long.MaxValue / (10L * local))); local *= 10) ;
      return local * ticks / frequency * (partsOfSecond / local);
    }

    /// <summary>
    /// Gets the stopwatches accuracy in parts of second.
    /// </summary>
    /// <value>The parts of second.</value>
    public long PartsOfSecond => partsOfSecond;

    /// <summary>
    /// A delegate that is used to test performance of methods.
    /// </summary>
    public delegate void TargetDelegate(object args);

    /// <summary>
    /// A delegate callback for the argument callback.
    /// </summary>
    public delegate object ArgsDelegate();

    /// <summary>
    /// Clock some method.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="args">Arguments.</param>
    /// <param name="repetitions">Repetitions.</param>
    public static string Clock(TargetDelegate target, ArgsDelegate args, int repetitions)
    {
      double ticks = Stopwatch.ClockTicks(target, args, repetitions);
      long ticksPerSecond = Stopwatch.TicksPerSecond;
      int lastIndexOfPoint = target.Target.ToString().LastIndexOf('.');
      string targetClassName = target.Target.ToString().Substring(lastIndexOfPoint + 1);
      return String.Format("Performance of {0}.{1}(\"{2}\"). Time: {3:f2} \u00B5s", targetClassName, target.Method.Name, args().ToString(), (1e6 * ticks / ticksPerSecond));
    }

    public static double ClockTicks(TargetDelegate target, ArgsDelegate args, int repetitions)
    {
      Stopwatch s = new Stopwatch(Stopwatch.TimeUnit.Unit_us);
      target(args());
      long start = Stopwatch.AbsoluteTicks;
      for (int i = 0; i < repetitions; i++)
      {
      }

      long cost = Stopwatch.AbsoluteTicks - start;
      start = Stopwatch.AbsoluteTicks;
      for (int i = 0; i < repetitions; i++)
      {
        target(args());
      }

      long endTicks = Stopwatch.AbsoluteTicks;
      double ticks = endTicks - start - cost;
      ticks = ticks / repetitions;
      return ticks;
    }

    internal long TicksTo100Ns(long ticks)
    {
      return (long)Math.Round((ticks * 1000 * 1000 * 10M) / frequency);
    }

    internal long TicksToUs(long ticks)
    {
      return (long)Math.Round((ticks * 1000 * 1000M) / frequency);
    }

    public long TicksToMs(long ticks)
    {
      return (long)Math.Round((ticks * 1000M) / frequency);
    }

    internal long TicksToS(long ticks)
    {
      return (long)Math.Round(ticks * 1M / frequency);
    }
  }
}
