/*
 * Text with default and translated values and a caption reference, plus string comparison, Clone
 * and a ToString that can use default captions.
 */
namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
	public interface ITextPropertyValue
	{
		string DefaultValue { get; }
		string TranslatedValue { get; }
		uint CaptionRef { get; }
		bool Equals(string other);
		ITextPropertyValue Clone();
		// [ToString] Interface
		string ToString(bool useDefaultCaptions);
	}
}
