using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    /// <summary>
    /// Writes parameter values into the software package of a TEA2 download, so the unit keeps
    /// them after programming.
    /// </summary>
    internal interface IJ1587ParameterPatcher
    {
        /// <summary>
        /// Patches the parameters into the package of the download.
        /// </summary>
        /// <returns>The parameters that could not be patched.</returns>
        List<IParameter> PatchParametersOnSoftwarePackage(Torronix.ApciPlus.Tea2.ISoftwareDownload softwareDownload, List<IParameter> parameters);
    }
}
