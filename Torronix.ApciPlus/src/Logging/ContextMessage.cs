/*
 * Log payload that records the thread id, nesting depth, message category and message object. It
 * also carries an optional call-stack Photo, which only the five-argument constructor sets.
 */
namespace Torronix.ApciPlus.Logging
{
  internal class ContextMessage
  {
    private const int Indent = 3;

    private int threadId;
    private MessageType type;
    private int nestingLevel;
    private object message;
    private Photo photo;

    internal MessageType Type { get { return type; } }
    internal int ThreadId { get { return threadId; } }
    internal int NestingLevel { get { return nestingLevel; } }
    internal object Message { get { return message; } }
    internal Photo Photo { get { return photo; } }

    /// <summary>
    /// Returns only the wrapped message's text. The thread, depth, type and photo have to be read
    /// from the properties.
    /// </summary>
    public override string ToString()
    {
      return message.ToString();
    }

    internal ContextMessage(int threadId, int nestingLevel, MessageType type, object message)
    {
      this.threadId = threadId;
      this.type = type;
      this.nestingLevel = nestingLevel;
      this.message = message;
    }

    internal ContextMessage(int threadId, int nestingLevel, MessageType type, object message, Photo photo)
    {
      this.threadId = threadId;
      this.type = type;
      this.nestingLevel = nestingLevel;
      this.message = message;
      this.photo = photo;
    }

    /// <summary>
    /// ContextLog sets one category for each of its entry points, and it chooses the IApciLog level
    /// separately.
    /// </summary>
    internal enum MessageType
    {
      Fatal,
      Error,
      Warning,
      Traffic,
      State,
      ThreadEnter,
      ThreadLeave,
      Enter,
      Leave,
      Detail,
      API
    }
  }
}
