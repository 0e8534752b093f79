namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestPowertrainFreezeFrameData
{
    /// <summary>
    /// Provides access to usage of ISO 15031-5 service 02 using <see cref="Communication.CommunicationLayer"/>.
    /// </summary>
    /// <remarks>
    /// Please refer to
    /// <see href="http://www.iso.org/iso/catalogue_detail.htm?csnumber=37184">ISO 15031-5</see>.
    /// </remarks>
    class NamespaceDoc
    {
    }
}
