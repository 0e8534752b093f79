namespace Torronix.Apis.Nams.OrderSoftware
{
    public enum OperationType
    {
        Kit,
        Campaign,
        Replace,
        Update,

        // Names the programming flows order a kit by.
        InstallToKit = Kit,
        StandardInstallKit = Kit
    }
}
