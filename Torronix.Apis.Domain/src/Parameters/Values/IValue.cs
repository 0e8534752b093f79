/*
 * Lets a parameter value render itself as a Newtonsoft JSON object.
 */
using Newtonsoft.Json.Linq;

namespace Torronix.Apis.Domain.Parameters.Values
{
    public interface IValue
    {
        JObject ToJsonObject();
    }
}
