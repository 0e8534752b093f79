/*
 * Picks the development key complement variant and the PC-to-adapter layer.
 */
namespace Torronix.ApciPlus.Tea2Plus
{
    public enum DevelopmentKeyCalculation
    {
        OnesComplement,
        TwosComplement
    }

    public enum PcToAdapterLayer
    {
        DatalinkLayer,
        NetworkLayer
    }
}
