/*
 * Routes log calls through a per-thread Context that stamps each message with the managed thread
 * id and a method nesting depth. Each entry point fetches or creates the calling thread's Context,
 * which wraps the payload in a ContextMessage at a fixed log level. Fatal and Error also attach a
 * call-stack Photo, Detail goes to Debug, and all other categories go to Info. LogMethod raises
 * the depth and returns a token whose Dispose lowers it again, so tokens must be disposed in
 * reverse order of creation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
  /// <summary>
  /// Logger which uses execution context state when logging.
  /// </summary>
  internal static class ContextLog
  {
    internal static void LogFatal(IApciLog log, Exception exception)
    {
      GetContext().Fatal(log, exception);
    }

    internal static void LogError(IApciLog log, Exception exception)
    {
      GetContext().Error(log, exception);
    }

    internal static void LogWarning(IApciLog log, object warning)
    {
      GetContext().Warning(log, warning);
    }

    internal static void LogTraffic(IApciLog log, object traffic)
    {
      GetContext().Traffic(log, traffic);
    }

    internal static void LogState(IApciLog log, object state)
    {
      GetContext().State(log, state);
    }

    internal static void LogAPI(IApciLog log, object state)
    {
      GetContext().API(log, state);
    }

    internal static void LogThreadEnter(IApciLog log)
    {
      GetContext().ThreadEnter(log);
    }

    internal static void LogThreadLeave(IApciLog log)
    {
      GetContext().ThreadLeave(log);
    }

    /// <summary>
    /// Dispose the returned object exactly once. Disposing it twice lowers the depth twice, and
    /// never disposing it leaves every later message on that thread one level deeper.
    /// </summary>
    internal static IDisposable LogMethod(IApciLog log, string methodName)
    {
      return GetContext().Enter(log, methodName);
    }

    internal static void LogDetail(IApciLog log, object detail)
    {
      GetContext().Detail(log, detail);
    }

    /// <summary>
    /// Contexts for each thread
    /// </summary>
    private static SortedDictionary<int, Context> contexts = new SortedDictionary<int, Context>();

    /// <summary>
    /// Entries are never removed from the dictionary, so each thread id that ever logged keeps its
    /// Context and nesting depth for the life of the process.
    /// </summary>
    private class Context
    {
      private int threadId;
      private int nestingLevel;

      internal Context(int threadId)
      {
        this.threadId = threadId;
      }

      internal void Fatal(IApciLog log, Exception exception)
      {
        // Because the snapshot is taken here, the captured stack drops ContextLog's own frames and
        // starts at the code that called it.
        log.Fatal(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.Fatal, exception, Camera.Snap()));
      }

      internal void Error(IApciLog log, Exception exception)
      {
        log.Error(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.Error, exception, Camera.Snap()));
      }

      internal void Warning(IApciLog log, object warning)
      {
        log.Warn(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.Warning, warning));
      }

      internal void Traffic(IApciLog log, object traffic)
      {
        log.Info(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.Traffic, traffic));
      }

      internal void State(IApciLog log, object state)
      {
        log.Info(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.State, state));
      }

      internal void API(IApciLog log, object state)
      {
        log.Info(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.API, state));
      }

      internal void ThreadEnter(IApciLog log)
      {
        log.Info(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.ThreadEnter, System.Threading.Thread.CurrentThread.Name));
      }

      internal void ThreadLeave(IApciLog log)
      {
        log.Info(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.ThreadLeave, System.Threading.Thread.CurrentThread.Name));
      }

      internal IDisposable Enter(IApciLog log, string methodName)
      {
        // Enter is logged before the increment and Leave decrements before it logs, so both
        // messages of a pair show the same depth. Example: at depth 0, Enter logs 0 and sets 1;
        // nested messages log at 1; Leave sets 0 and logs 0.
        log.Info(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.Enter, methodName));
        nestingLevel++;
        return new Method(this, log, methodName);
      }

      internal void Leave(IApciLog log, string methodName)
      {
        nestingLevel--;
        log.Info(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.Leave, methodName));
      }

      internal void Detail(IApciLog log, object detail)
      {
        log.Debug(new ContextMessage(threadId, nestingLevel, ContextMessage.MessageType.Detail, detail));
      }
    }

    private class Method : IDisposable
    {
      private Context context;
      private IApciLog log;
      private string methodName;

      internal Method(Context context, IApciLog log, string methodName)
      {
        this.context = context;
        this.log = log;
        this.methodName = methodName;
      }

      public void Dispose()
      {
        context.Leave(log, methodName);
      }
    }

    /// <summary>
    /// The lock guards the shared dictionary when threads insert their first entries at the same
    /// time. A later thread that gets a reused thread id also gets the existing Context and its
    /// depth.
    /// </summary>
    private static Context GetContext()
    {
      lock (contexts)
      {
        int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        if (!contexts.ContainsKey(threadId))
          contexts.Add(threadId, new Context(threadId));
        return contexts[threadId];
      }
    }
  }
}
