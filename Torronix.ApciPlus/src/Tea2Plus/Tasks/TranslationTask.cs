/*
 * Translates texts: asks the text data source for the translations of the texts' caption
 * references and stores each translation in its text (texts whose reference has no translation
 * keep their default). The texts are taken when the task runs, so they may come from tasks that
 * ran before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class TranslationTask : DataSourceTask<IDictionary<uint, string>>
    {
        private readonly ITextDataSource source;
        private readonly Func<IEnumerable<ITextPropertyValue>> texts;

        public TranslationTask(ITextDataSource source, Func<IEnumerable<ITextPropertyValue>> texts, int priority)
            : base(priority)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.texts = texts;
        }

        protected override IDictionary<uint, string> Query()
        {
            List<ITextPropertyValue> toTranslate = (texts() ?? Enumerable.Empty<ITextPropertyValue>()).Where(t => t != null).ToList();
            if (toTranslate.Count == 0)
            {
                return new Dictionary<uint, string>();
            }

            Dictionary<uint, string> translations = source.FillWithTranslatedCaptions(toTranslate) ?? new Dictionary<uint, string>();
            foreach (TextPropertyValue text in toTranslate.OfType<TextPropertyValue>())
            {
                string translated;
                if (translations.TryGetValue(text.CaptionRef, out translated))
                {
                    text.TranslatedValue = translated;
                }
            }

            return translations;
        }
    }
}
