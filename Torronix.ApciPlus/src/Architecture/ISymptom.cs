/*
 * A symptom, carried as one read-only text string.
 */
namespace Torronix.ApciPlus.Architecture
{
    public interface ISymptom
    {
        string Text { get; }
    }
}
