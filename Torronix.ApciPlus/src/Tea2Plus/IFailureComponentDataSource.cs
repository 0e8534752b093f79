using System.Collections.Generic;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Entities;


namespace Torronix.ApciPlus.Tea2Plus
{
    /// <summary>
    /// Looks up failure components and whether trouble codes are supported for a main software part
    /// number and a node.
    /// </summary>
    public interface IFailureComponentDataSource : IDataSource
    {
        /// <summary>
        /// Dictionary mapping from failure component identifier to corresponding <see cref="IFailureComponentData"/>
        /// </summary>
        IDictionary<ushort, IFailureComponentData> GetComponents(string msw, INodeName nodeName, IEnumerable<ushort> failureComponentIdentifiers, bool translatedTexts);

        /// <summary>
        /// List of components read from the failurecomponentdata for the provided msw and node name
        /// </summary>
        List<IFailureComponentData> GetComponents(string msw, INodeName nodeName, bool translatedTexts);

        /// <summary>
        /// Retrieves the list of components read from the failurecomponentdata for the provided msw and node family.
        /// </summary>
        List<IFailureComponentData> GetComponents(string msw, ushort nodeFamily, bool translatedTexts);

        /// <summary>
        /// Returns the XML table for the given node family that desribes which components are supported
        /// and indicates their respective failure component identifiers.
        /// </summary>
        string GetComponentsXml(string msw, ushort nodeFamily);

        /// <summary>
        /// Checks if the DTC is supported by the provided msw.
        /// </summary>
        /// <param name="dtc">The dtc that should be checked against the specified msw.</param>
        /// <param name="msw">the msw to check against</param>
        /// <returns>true if the dtc is found in the FailureComponentData.xml list of supported dtc:s</returns>
        bool IsDtcSupportedByMsw(Dtc dtc, string msw);

        /// <summary>
        /// Checks if the fault code is supported by the provided msw.
        /// </summary>
        bool IsDtcSupportedByMsw(ushort faultCode, string msw);

        /// <summary>
        /// Checks if the DTCs are supported by the provided msw.
        /// </summary>
        bool AreDtcsSupportedByMsw(List<Dtc> dtcs, string msw);

        /// <summary>
        /// Checks if the DTCs are supported by the provided msw.
        /// </summary>
        bool AreDtcsSupportedByMsw(List<ushort> faultCodes, string msw);

        /// <summary>
        /// Retrieves the initial fill for the Dtc mapping dictionary base dependent on the content in the
        /// supplied doid filter and the supplied list of nodes.
        /// </summary>
        Dictionary<byte, Dtc> GetFailureComponentDictionary(IDoidFilter doidFilter, List<Architecture.Entities.INode> nodes);
    }
}
