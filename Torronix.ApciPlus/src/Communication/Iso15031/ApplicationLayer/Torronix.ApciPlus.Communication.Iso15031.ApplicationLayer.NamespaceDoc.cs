namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
    /// <summary>
    /// Provides access to the version 2004-08 ISO 15031-5 Application Layer communication using <see cref="Communication.CommunicationLayer"/>.
    /// </summary>
    /// <remarks>
    /// Please refer to
    /// <see href="http://www.iso.org/iso/catalogue_detail.htm?csnumber=37184">ISO 15031-5</see>.
    /// </remarks>
    class NamespaceDoc
    {
    }
}
