/*
 * Kinds of operation a request or lock can name. StringEnumConverter makes JSON carry member
 * names, so renaming a member changes the wire format.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Torronix.GDSP.NAMS.Contract
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ActionType
    {
        Refresh,
        Replace,
        Update,
        Campaign,
        Warehouse,
        ChangeLanguage,
        Kit,
        ForceVda,
        PrvUpdate,
        ServiceKit,
        ResolveProduct,
        ResolveNode,
        SingleUpdate,
        GenericUpdate
    }
}
