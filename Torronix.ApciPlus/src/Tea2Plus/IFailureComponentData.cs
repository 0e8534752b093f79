/*
 * Failure component: Doid, caption, ushort identifier and a settable translated-texts flag, with
 * equality.
 */
namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IFailureComponentData
    {
        string Doid { get; }
        string Caption { get; }
        ushort FailureComponentIdentifier { get; }
        bool AreTextsTranslated { get; set; }
        bool Equals(IFailureComponentData other);
    }
}
