/*
 * Turns logging events into single text lines that carry a timestamp relative to a reference time,
 * a thread id column and an indent for the nesting level. Format(ApciPlusLoggingEvent) picks a
 * prefix for each ContextMessage type and builds the shared column start with StartMessage.
 * FormatFault renders errors by putting exception messages, Data entries and inner exceptions on
 * one line, then adds any captured call stack as extra lines. UnitInNoOf100ns is read by both
 * Format and GetTimestampUnit, so changing it changes both the printed numbers and the unit
 * reported for them.
 */
using System;
using System.IO;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
    internal class InternalLayout
    {
        /// <summary>
        /// Length of one printed timestamp step in 100 ns units; 10 * 1000 makes one step 1 ms. It
        /// is static and writable, so a change affects every instance.
        /// </summary>
        internal static long UnitInNoOf100ns = 10 * 1000;
        private const int Indent = 3;
        private readonly long ticksPerSecond;
        private readonly long referenceTime;
        
        /// <summary>
        /// referenceTime is the tick value printed as 0, and ticksPerSecond converts TimeStamp
        /// ticks into seconds; Format divides by ticksPerSecond, so it must not be zero.
        /// </summary>
        internal InternalLayout(long referenceTime, long ticksPerSecond)
        {
            this.referenceTime = referenceTime;
            this.ticksPerSecond = ticksPerSecond;
        }

        
        public void Format(TextWriter writer, ApciPlusLoggingEvent loggingEvent)
        {
            // The TextWriter overload ends each entry with CRLF.
            writer.Write(Format(loggingEvent) + "\r\n");
        }

        /// <summary>
        /// Replaces each run of CR and LF characters with one space, but only when more text
        /// follows, so trailing line breaks are dropped: "a\r\nb\n" becomes "a b".
        /// </summary>
        private string NewlinesToSpaces(string txt)
        {
            string textAsOneLine = "";
            bool multiLines = false;
            foreach (char c in txt)
            {
                if (c == '\n' || c == '\r')
                {
                    multiLines = true;
                }
                else
                {
                    if (multiLines)
                    {
                        textAsOneLine += " ";
                        multiLines = false;
                    }
                    textAsOneLine += c;
                }
            }
            return textAsOneLine;
        }

        /// <summary>
        /// The exception type name is empty when the message is not an Exception. If a Photo is
        /// attached, each call stack frame goes on its own CRLF-separated line that repeats the
        /// intro; the first frame is marked STACK: and the rest are padded to the same width.
        /// </summary>
        private string FormatFault(string severity, ContextMessage message, string intro, ApciPlusLoggingEvent loggingEvent)
        {
            Exception exception = message.Message as Exception;
            string exceptionName = exception != null ? exception.GetType().Name : "";
            string txt = String.Format("{0}{1}: [{2}] {3}: ", intro, severity, loggingEvent.LoggerName, exceptionName);
            if (exception == null)
            {
                txt += message.Message;
            }
            else
            {
                txt += FormatFault(exception);
            }

            if (message.Photo != null)
            {
                bool first = true;
                foreach (var stackTrace in message.Photo.CallStack)
                {
                    string indent = "         ";
                    if (first)
                    {
                        indent = "   STACK:";
                        first = false;
                    }
                    txt += String.Format("\r\n{0}{1} {2}", intro, indent, stackTrace);
                }
            }
            return txt;
        }

        /// <summary>
        /// Puts an exception chain on one line by recursion: the exception's own message, then its
        /// Data entries if any, then the inner exception in parentheses, for example "Outer
        /// [Code=5] (Inner)".
        /// </summary>
        private string FormatFault(Exception exception)
        {
            var inner = exception.InnerException;
            var data = exception.Data;
            if (inner == null)
            {
                if (data == null || data.Count == 0)
                {
                    return NewlinesToSpaces(exception.Message);
                }
                return String.Format("{0} {1}", NewlinesToSpaces(exception.Message), FormatData(data));
            }
            if (data == null || data.Count == 0)
            {
                return String.Format("{0} ({1})", NewlinesToSpaces(exception.Message), FormatFault(inner));
            }
            return String.Format("{0} {1} ({2})", NewlinesToSpaces(exception.Message), FormatData(data), FormatFault(inner));

        }

        /// <summary>
        /// Renders entries as "[k1=v1, k2=v2]" in enumeration order. The counter also tests for the
        /// first entry, and an empty dictionary gives an empty string with no brackets.
        /// </summary>
        private string FormatData(System.Collections.IDictionary data)
        {
            string txt = "";
            int count = 0;
            foreach (System.Collections.DictionaryEntry entry in data)
            {
                if (count++ == 0)
                {
                    txt += "[";
                }
                else
                {
                    txt += ", ";
                }
                txt += String.Format("{0}={1}", entry.Key, entry.Value);
            }
            if (count > 0)
            {
                txt += "]";
            }
            return txt;

        }

        internal string Format(ApciPlusLoggingEvent loggingEvent)
        {
            // Ticks since referenceTime are scaled to 100 ns units, then divided by
            // UnitInNoOf100ns; with ticksPerSecond 1000 and a difference of 5 this gives 50000
            // units, and 50000 / 10000 = 5. Integer division truncates.
            long ms = (10000000 * (loggingEvent.TimeStamp - referenceTime)) / ticksPerSecond / UnitInNoOf100ns;
            ContextMessage cm = loggingEvent.MessageObject as ContextMessage;
            if (cm != null)
            {
                ContextMessage message = cm;
                int noOfSpaces = 0;
                // Thread enter and leave lines get no nesting indent; every other type is indented
                // by Indent spaces per level.
                if (message.Type != ContextMessage.MessageType.ThreadEnter &&
                    message.Type != ContextMessage.MessageType.ThreadLeave)
                {
                    noOfSpaces = Indent * message.NestingLevel;
                }
                var start = StartMessage(ms, message, noOfSpaces);

                switch (message.Type)
                {
                    case ContextMessage.MessageType.Fatal:
                        return FormatFault("## FATAL", message, start, loggingEvent);
                    case ContextMessage.MessageType.Error:
                        return FormatFault("@@ ERROR", message, start, loggingEvent);
                    case ContextMessage.MessageType.Warning:
                        return String.Format("{0}¤¤ WARNING {1}", start, message.Message);
                    case ContextMessage.MessageType.Traffic:
                        return String.Format("{0}{1} {2}", start, loggingEvent.LoggerName, message.Message);
                    case ContextMessage.MessageType.State:
                        return String.Format("{0}STATE {1} {2}", start, GetClassName(loggingEvent.LoggerName), message.Message);
                    case ContextMessage.MessageType.API:
                        // API lines show the full logger name, while the other typed lines either
                        // show the full name or keep only the part after the last dot.
                        return String.Format("{0} {1} {2}", start, GetApiName(loggingEvent.LoggerName), message.Message);
                    case ContextMessage.MessageType.ThreadEnter:
                        return String.Format("{0}~> ENTER THREAD \"{1}\"", start, message.Message);
                    case ContextMessage.MessageType.ThreadLeave:
                        return String.Format("{0}<~ LEAVE THREAD \"{1}\"", start, message.Message);
                    case ContextMessage.MessageType.Enter:
                        return String.Format("{0}++ {1}.{2}", start, GetClassName(loggingEvent.LoggerName), message.Message);
                    case ContextMessage.MessageType.Leave:
                        return String.Format("{0}-- {1}.{2}", start, GetClassName(loggingEvent.LoggerName), message.Message);
                    case ContextMessage.MessageType.Detail:
                        return String.Format("{0}DEBUG {1} {2}", start, GetClassName(loggingEvent.LoggerName), message.Message);
                    default:
                        return String.Format("{0} {1} {2}", start, GetClassName(loggingEvent.LoggerName), message.Message);
                }

            }
            // Events whose message is not a ContextMessage have no thread id or nesting level, so
            // ?? fills the thread column.
            return String.Format("{0,8} [??] {1}", ms, loggingEvent.MessageObject);
        }

        /// <summary>
        /// Chooses ns, µs, ms or s by the size of UnitInNoOf100ns and returns how many of that unit
        /// one printed step is. With the default 10000 the third branch applies: 10000/10/1000 = 1,
        /// unit ms. A value of 5 gives 100*5 = 500 ns.
        /// </summary>
        internal static long GetTimestampUnit(out string unit)
        {
            long timestampUnitMultiplier = 100;
            unit = "ns";
            if (UnitInNoOf100ns < 10)
            {
                timestampUnitMultiplier *= UnitInNoOf100ns;
            }
            else if (UnitInNoOf100ns < 10 * 1000)
            {
                timestampUnitMultiplier = UnitInNoOf100ns/10;
                unit = "µs";
            }
            else if (UnitInNoOf100ns < 10 * 1000 * 1000)
            {
                timestampUnitMultiplier = UnitInNoOf100ns / 10/1000;
                unit = "ms";
            }
            else
            {
                timestampUnitMultiplier = UnitInNoOf100ns / 10/1000/1000;
                unit = "s";
            }
            return timestampUnitMultiplier;
        }

        private string StartMessage(long timestamp, ContextMessage message, int indentation)
        {
            // The timestamp is right-aligned in 8 characters and the thread id in 2 inside
            // brackets, followed by the nesting indent plus one separating space.
            string start = String.Format("{0,8} [{1,2}]", timestamp, message.ThreadId);
            return start + new string(' ', indentation + 1);
        }

        private string GetClassName(string loggerName)
        {
            // With no dot, LastIndexOf returns -1, so the whole name is returned; "A.B.Pump" gives
            // "Pump".
            int lastDot = loggerName.LastIndexOf('.');
            return loggerName.Substring(lastDot + 1);
        }

        private string GetApiName(string loggerName)
        {
            return loggerName;
        }

    }
}
