/*
 * Byte-sized list of adapter kinds; NotDetermined is value 0, so default(AdapterType) yields it.
 */
namespace Torronix.ApciPlus.Communication
{
    public enum AdapterType : byte
    {
        NotDetermined,
        Uwa88890020,
        Vci88890133,
        Vocom88890300,
        Vocom2Variant1,
        Vocom2Variant2,
        Vocom2Variant3,
    }
}
