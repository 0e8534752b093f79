namespace Torronix.Apis.Configuration
{
    /// <summary>Marks a configuration of the Torronix backend services.</summary>
    public interface IConfig
    {
    }
}
