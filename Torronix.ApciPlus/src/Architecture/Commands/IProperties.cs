namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Common base of the property sets that choose what a command returns.
    /// </summary>
    public interface IProperties
    {
    }
}
