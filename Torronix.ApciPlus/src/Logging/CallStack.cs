/*
 * Captures the current thread's stack trace with file and line data and drops frames whose
 * declaring type lies in one given namespace. The remaining frames are exposed as an enumeration
 * of "at Type.Method() in file:line" strings. Capture builds the trace and then filters it.
 * CallStackEnumerator formats each frame only when Current is read, so a formatting failure
 * becomes an error string instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Torronix.ApciPlus.Logging
{
  internal class CallStack : IEnumerable
  {
    private StackFrame[] stackFrames;

    internal static CallStack Capture(string namespaceToExclude)
    {
      CallStack callStack = new CallStack();
      callStack.RemoveFrames(namespaceToExclude);
      return callStack;
    }

    internal CallStack()
    {
      StackTrace stackTrace = new StackTrace(true);
      stackFrames = stackTrace.GetFrames();
    }

    public IEnumerator GetEnumerator()
    {
      return new CallStackEnumerator(stackFrames);
    }

    /// <summary>
    /// Matching is exact namespace equality, so frames from child namespaces are kept. Frames with
    /// no method or no declaring type are always kept.
    /// </summary>
    private void RemoveFrames(string namespaceToExclude)
    {
      List<StackFrame> f = new List<StackFrame>();
      foreach (StackFrame frame in stackFrames)
      {
        MethodBase method = frame.GetMethod();
        Type t = method != null ? method.DeclaringType : null;
        if (t == null || t.Namespace != namespaceToExclude)
          f.Add(frame);
      }

      stackFrames = f.ToArray();
    }
  }

  internal class CallStackEnumerator : IEnumerator
  {
    private StackFrame[] stackFrames;
    /// <summary>
    /// Starts before the first frame, so MoveNext must be called before Current is read.
    /// </summary>
    private int current = -1;

    public CallStackEnumerator(StackFrame[] stackFrames)
    {
      this.stackFrames = stackFrames;
    }

    /// <summary>
    /// Reading Current before MoveNext, or after MoveNext has returned false, indexes outside the
    /// array inside the try, and that exception comes back as the error string.
    /// </summary>
    public object Current
    {
      get
      {
        try
        {
          string element = "at ";
          StackFrame frame = stackFrames[current];
          if (frame == null)
            element += "<unknown frame>";
          else
          {
            MethodBase method = frame.GetMethod();
            Type declaringType = method != null ? method.DeclaringType : null;
            element += (declaringType != null ? declaringType.ToString() : "<unknown>");
            element += ".";
            element += method != null ? method.Name : "<unknown>";
            element += "() in ";
            element += frame.GetFileName();
            element += ":line ";
            element += frame.GetFileLineNumber();
          }

          return element;
        }
        catch (Exception e)
        {
          return string.Format("Error rendering stackframe: {0}", e.Message);
        }
      }
    }

    public bool MoveNext()
    {
      current++;
      return current < stackFrames.Length;
    }

    public void Reset()
    {
      current = -1;
    }
  }
}
