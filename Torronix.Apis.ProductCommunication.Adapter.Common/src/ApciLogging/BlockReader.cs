/*
 * Splits log lines into blocks: consecutive ordinary lines form one block, and each line matching
 * the API ExecuteAsync or Completion pattern comes back alone as the next block. Null marks
 * the end. Example: [a, b, API ExecuteAsync x, c] yields [a, b], then [API ExecuteAsync x], then
 * [c], then null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciLogging
{
    public class BlockReader
    {
        private const string executeAsyncRegexPattern = @"\bAPI\b.*\bExecuteAsync\b";
        private const string completionRegexPattern = @"\bAPI\b.*\bCompletion\b";
        private readonly List<string> logs;
        private int position;
        /// <summary>
        /// A matched line held back so the current block ends before it; position already points
        /// past it.
        /// </summary>
        private string regexMatch;

        public BlockReader(IEnumerable<string> logs)
        {
            this.logs = logs.ToList();
            this.position = 0;
        }

        internal List<string> ReadNextBlock()
        {
            var logEntries = new List<string>();

            if (regexMatch != null)
            {
                logEntries.Add(regexMatch);
                regexMatch = null;
                return logEntries;
            }

            if (position >= logs.Count)
            {
                return null;
            }
            
            for (int i = position; i < logs.Count; i++)
            {

                if (Regex.Match(logs[i], executeAsyncRegexPattern).Success || Regex.Match(logs[i], completionRegexPattern).Success)
                {
                    regexMatch = logs[i];
                    position++;
                    return logEntries.Any() ? logEntries : ReadNextBlock();
                }

                logEntries.Add(logs[i]);
                position++;
            }

            return logEntries;
        }
    }
}
