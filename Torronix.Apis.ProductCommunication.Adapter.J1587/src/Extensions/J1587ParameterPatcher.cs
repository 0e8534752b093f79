using System;
using System.Collections.Generic;
using System.Text;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Tea2;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    /// <summary>
    /// Patches transferable parameter values into the software package of a TEA2 download through
    /// the driver of the download's connection: the package becomes the driver's patch block, and
    /// each parameter is patched at the place its binding names. A parameter that cannot be
    /// patched is returned instead of failing the download.
    /// </summary>
    internal class J1587ParameterPatcher : IJ1587ParameterPatcher
    {
        private readonly IApciFactoryRequests apciFactoryRequests;

        public J1587ParameterPatcher(IApciFactoryRequests apciFactoryRequests)
        {
            this.apciFactoryRequests = apciFactoryRequests ?? throw new ArgumentNullException(nameof(apciFactoryRequests));
        }

        public List<IParameter> PatchParametersOnSoftwarePackage(Torronix.ApciPlus.Tea2.ISoftwareDownload softwareDownload, List<IParameter> parameters)
        {
            var failedParameters = new List<IParameter>();
            var apciService = CommunicationBroker.Instance.GetApciCommunication(softwareDownload.Connection);
            var content = softwareDownload.SoftwarePackage.Content;
            var mswPartNumber = new StringBuilder();
            var dst1PartNumber = new StringBuilder();

            // A package the driver cannot load as a patch block fails the whole patch.
            apciService.CreatePatchBlock(content, content.Length, mswPartNumber, dst1PartNumber);
            // The download then writes the driver's patch block instead of the plain package.
            softwareDownload.SoftwarePackage.Patched = true;
            apciFactoryRequests.Log.Trace($"Patching {parameters.Count} parameter(s) into MSW {mswPartNumber}, DST1 {dst1PartNumber}");

            foreach (var parameter in parameters)
            {
                try
                {
                    var parameterStruct = ((Tea2Parameter)parameter).ParameterBinding.ParameterStruct;
                    var value = parameter.PrimitiveValue;

                    if (value.Type == typeof(string))
                    {
                        apciService.PatchStringParameter(parameterStruct, new StringBuilder((string)value));
                    }
                    else
                    {
                        apciService.PatchNumericParameter(parameterStruct, new[] { (double)value });
                    }
                }
                catch (Exception exception)
                {
                    apciFactoryRequests.Log.Warn($"Unable to patch parameter {parameter.Id?.Code}: {exception}");
                    failedParameters.Add(parameter);
                }
            }

            return failedParameters;
        }
    }
}
