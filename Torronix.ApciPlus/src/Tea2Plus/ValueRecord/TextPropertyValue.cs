/*
 * A text of the parameter data: the default text from the data definition, the reference of its
 * caption in the text database and, once a translation was fetched, the translated text. The text
 * shown is the translation when there is one, otherwise the default text.
 */
using System;
using Newtonsoft.Json;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    [Serializable]
    public class TextPropertyValue : ITextPropertyValue
    {
        public TextPropertyValue(string defaultValue)
            : this(0, defaultValue, null)
        {
        }

        public TextPropertyValue(uint captionRef, string defaultValue)
            : this(captionRef, defaultValue, null)
        {
        }

        [JsonConstructor]
        public TextPropertyValue(uint captionRef, string defaultValue, string translatedValue)
        {
            CaptionRef = captionRef;
            DefaultValue = defaultValue;
            TranslatedValue = translatedValue;
        }

        public string DefaultValue { get; private set; }

        /// <summary>
        /// Null until a translation has been filled in.
        /// </summary>
        public string TranslatedValue { get; internal set; }

        public uint CaptionRef { get; private set; }

        [JsonIgnore]
        public bool IsTranslated => TranslatedValue != null;

        public bool Equals(string other)
        {
            return string.Equals(ToString(), other);
        }

        public ITextPropertyValue Clone()
        {
            return new TextPropertyValue(CaptionRef, DefaultValue, TranslatedValue);
        }

        public string ToString(bool useDefaultCaptions)
        {
            return useDefaultCaptions || TranslatedValue == null ? DefaultValue : TranslatedValue;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public override bool Equals(object obj)
        {
            var other = obj as TextPropertyValue;
            return other != null &&
                   CaptionRef == other.CaptionRef &&
                   string.Equals(DefaultValue, other.DefaultValue) &&
                   string.Equals(TranslatedValue, other.TranslatedValue);
        }

        public override int GetHashCode()
        {
            return CaptionRef.GetHashCode() ^ (DefaultValue == null ? 0 : DefaultValue.GetHashCode());
        }

        public static explicit operator string(TextPropertyValue text)
        {
            return text?.ToString();
        }
    }
}
