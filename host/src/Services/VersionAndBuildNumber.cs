// Stands in for the Android head project's IVersionAndBuildNumber service.
using System.Reflection;
using BeldaRen.Interfaces;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// The version of the app assembly: its informational version when it has one, else its
    /// assembly version.
    /// </summary>
    public class VersionAndBuildNumber : IVersionAndBuildNumber
    {
        public string GetVersionNumber()
        {
            var assembly = typeof(App).Assembly;
            var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            return informational != null ? informational.InformationalVersion : assembly.GetName().Version.ToString();
        }
    }
}
