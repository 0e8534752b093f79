using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture
{
    /// <summary>
    /// Language source for captions; Language selects the translation, and SetDefaultLanguage
    /// resets it to the data source's own default.
    /// </summary>
    public interface ILanguageData : IDataSource, IDisposable
    {
        /// <summary>
        /// The chosen language for translated captions.
        /// </summary>
        string Language { get; set; }

        /// <summary>
        /// Sets the default language to the language specified in the datasource.
        /// </summary>
        void SetDefaultLanguage();

        /// <summary>
        /// The list of suppored languages
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetSupportedLanguages();
    }
}
