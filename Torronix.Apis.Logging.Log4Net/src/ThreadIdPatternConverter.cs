namespace Torronix.Apis.Logging.Log4Net
{
  using System.IO;
  using System.Threading;

  using global::log4net.Util;

  /// <summary>
  /// Write the current thead id.
  /// </summary>
  public class ThreadIdPatternConverter : PatternConverter
  {
    /// <inheritdoc />
    protected override void Convert(TextWriter writer, object state)
    {
      // This writes the managed thread id, which is not the operating system thread id.
      writer.Write(Thread.CurrentThread.ManagedThreadId);
    }
  }
}
