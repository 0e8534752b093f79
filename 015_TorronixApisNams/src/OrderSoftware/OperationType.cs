namespace Torronix.Apis.Nams.OrderSoftware
{
    public enum OperationType
    {
        Kit,
        Campaign,
        Replace,
        Update
    }
}
