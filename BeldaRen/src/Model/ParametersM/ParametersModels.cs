/*
 * Declares an internal class with no members in the ParametersM namespace.
 */

namespace BeldaRen.Model.ParametersM
{
    class ParametersModels
    {
    }
}
