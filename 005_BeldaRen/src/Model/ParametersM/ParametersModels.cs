/*
 * Declares an internal class with no members in the ParametersM namespace.
 */
using Helpers.Models.Enums;
using Helpers.Models.ParametersModel;
using voltaxservices;

namespace BeldaRen.Model.ParametersM
{
    class ParametersModels
    {
    }
}
