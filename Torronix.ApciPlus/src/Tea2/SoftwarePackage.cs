/*
 * The software to download into a Tea2 ECU, as one block of bytes (the packages joined, each led
 * by its header line). The driver checks it before the download and tells what it holds and which
 * bus speeds the ECU's MSW supports. Parameter values can be patched into it in the driver
 * before it is downloaded.
 */
using System;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.CommunicationBroking;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class SoftwarePackage
    {
        private SoftwarePackage(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; }

        /// <summary>
        /// Set once parameter values were patched into the package in the driver (its patch block,
        /// CreatePatchBlock and Patch*Parameter): the download then writes the patched block.
        /// </summary>
        public bool Patched { get; set; }

        public static SoftwarePackage Create(byte[] content)
        {
            return new SoftwarePackage(content);
        }

        /// <summary>
        /// Lets the driver of the connection check the package.
        /// </summary>
        public ApciDef.PackageInfo CheckPackage(IConnection connection)
        {
            return CommunicationBroker.Instance.GetApciCommunication(connection).CheckBlockEx(Content);
        }
    }
}
