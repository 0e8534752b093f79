namespace Torronix.Apis.Logging.Log4Net
{
  using System;
  using System.IO;
  using System.Text;
  using System.Text.RegularExpressions;

  using global::log4net;

  /// <summary>
  ///   Logs to a log4net log.
  /// </summary>
  public class Log4NetStream : Stream
  {
    /// <summary>
    /// Lines matching this pattern are dropped and not logged.
    /// </summary>
    private static readonly Regex Regex = new Regex("===== FLUSHING.*?\\.NET\\sPRIVATE\\sLOG.*?APCI\\+\\s0\\.0\\.0\\.0");
    private readonly ILog logger;

    /// <summary>
    ///   Create a new instance of the <see cref="Log4NetStream" />, accepting a valid <see cref="ILog" />.
    /// </summary>
    /// <param name="logger">A valid <see cref="ILog" /> instance, possibly acquired from <see cref="LogManager" />.</param>
    public Log4NetStream(ILog logger)
    {
      if (logger == null)
      {
        throw new ArgumentNullException("logger");
      }

      this.logger = logger;
    }

    /// <inheritdoc />
    public override bool CanRead => false;

    /// <inheritdoc />
    public override bool CanSeek => false;

    /// <inheritdoc />
    public override bool CanWrite => true;

    /// <inheritdoc />
    public override long Length => 0L;

    /// <inheritdoc />
    public override long Position { get; set; }

    /// <summary>
    /// Holds bytes received so far that do not yet form a complete CRLF-terminated line. A trailing
    /// partial line is never emitted until a later CRLF arrives.
    /// </summary>
    private string currentLine = "";

    /// <inheritdoc />
    public override void Flush()
    {
      // no buffer at this level
    }

    /// <inheritdoc />
    public override long Seek(long offset, SeekOrigin origin)
    {
      return 0L;
    }

    /// <inheritdoc />
    public override void SetLength(long value)
    {
      // length is always 0
    }

    /// <inheritdoc />
    public override int Read(byte[] buffer, int offset, int count)
    {
      return 0;
    }

    /// <inheritdoc />
    public override void Write(byte[] buffer, int offset, int count)
    {
      // Each chunk is decoded on its own, so a multi-byte UTF-8 character split across two Write
      // calls turns into replacement characters.
      var encoding = Encoding.UTF8;
      // The lock serializes concurrent writers, so the buffered partial line and the order of
      // emitted lines stay consistent.
      lock (this)
      {
        this.currentLine += encoding.GetString(buffer, offset, count);
        var index = this.currentLine.IndexOf("\r\n", StringComparison.InvariantCulture);

        // One write can hold several lines. Each complete line is logged at Debug, and the
        // remainder stays buffered. A line ending in a bare LF is not split.
        while (index >= 0)
        {
          var line = this.currentLine.Substring(0, index);
          if (!Regex.IsMatch(line))
          {
            this.logger.Debug(line);
          }

          this.currentLine = this.currentLine.Substring(index + 2);
          index = this.currentLine.IndexOf("\r\n", StringComparison.InvariantCulture);
        }
      }
    }
  }
}
