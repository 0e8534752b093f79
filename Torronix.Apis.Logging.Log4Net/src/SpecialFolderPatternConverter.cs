namespace Torronix.Apis.Logging.Log4Net
{
  using System;
  using System.IO;

  using global::log4net.Util;

  /// <summary>
  /// Write out a special folder path.
  /// See https://msdn.microsoft.com/en-us/library/system.environment.specialfolder(v=vs.110).aspx for available folders. It isn't quite exhaustive.
  /// </summary>
  public class SpecialFolderPatternConverter : PatternConverter
  {
    /// <inheritdoc />
    protected override void Convert(TextWriter writer, object state)
    {
      // Option is the pattern option, such as %folder{ApplicationData}. The parse ignores case. An
      // unknown or missing option throws from Enum.Parse when the pattern is rendered.
      var specialFolder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), this.Option, true);
      writer.Write(Environment.GetFolderPath(specialFolder));
    }
  }
}
