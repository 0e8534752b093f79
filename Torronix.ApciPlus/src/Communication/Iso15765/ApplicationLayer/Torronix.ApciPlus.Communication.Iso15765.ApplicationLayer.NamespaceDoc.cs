namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    /// <summary>
    /// Provides access to the version 2006-10 ISO 15765-2 Application Layer (ISO 14229) communication using <see cref="Communication.CommunicationLayer"/>.
    /// </summary>
    /// <remarks>
    /// Please refer to
    /// <see href="http://www.iso.org/iso/home/store/catalogue_ics/catalogue_detail_ics.htm?csnumber=36739">ISO 14229</see>.
    /// </remarks>
    class NamespaceDoc
    {
    }
}
