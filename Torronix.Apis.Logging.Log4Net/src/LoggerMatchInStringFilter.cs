namespace Torronix.Apis.Logging.Log4Net
{
  using System;

  using global::log4net.Core;
  using global::log4net.Filter;

  /// <summary>
  /// Logger name filter.
  /// Based on log4net's <see cref="global::log4net.Filter.LoggerMatchFilter"/> class, but modified to support partial search in string.
  /// Accepts or Denies an event based on the LoggerName containing a string.
  /// </summary>
  /// <remarks>
  /// <para>
  /// Accepts or Denies an event based on the LoggerName containing a
  /// string supplied as a Parameter
  /// </para>
  /// </remarks>
  public class LoggerMatchInStringFilter : FilterSkeleton
  {
    /// <summary>
    /// Gets or sets a value to indicate if this event should be
    /// logged when the logger name matches.
    /// </summary>
    public bool AcceptOnMatch { get; set; } = true;

    /// <summary>
    /// Gets or sets a value to Logger name.
    /// </summary>
    public string LoggerToMatch { get; set; }

    /// <summary>
    /// Check if the event should be logged.
    /// </summary>
    /// <param name="loggingEvent">The event to check</param>
    /// <returns>
    /// A value to indicate if the event should be logged.
    /// </returns>
    public override FilterDecision Decide(LoggingEvent loggingEvent)
    {
      if (loggingEvent == null)
      {
        throw new ArgumentNullException("loggingEvent");
      }

      // This is an ordinal substring test on the logger name, so for example "Api" matches
      // "Torronix.Apis". An empty or null LoggerToMatch never matches, and the event falls through
      // as Neutral.
      if (!string.IsNullOrEmpty(this.LoggerToMatch) && loggingEvent.LoggerName.Contains(this.LoggerToMatch))
      {
        // On a match the decision is final, either Accept or Deny. Neutral lets the next filter in
        // the chain decide.
        return this.AcceptOnMatch ? FilterDecision.Accept : FilterDecision.Deny;
      }

      return FilterDecision.Neutral;
    }
  }
}
