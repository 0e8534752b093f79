using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// The base class for Routine response. Different products need to have these.
    /// </summary>
    public class RoutineResponseBase : ResponseBase
    {
    }
}
