/*
 * Reads each named stream in full and joins them into one package for the unit, where each
 * stream's name is placed before its bytes as a header line unless the bytes already begin with
 * it. The constructor builds the package, wraps it in a Tea2 download over the connection and
 * picks the bus speed, which may query the unit. Call PatchTransferableParameters before
 * ExecuteAsync. Progress and completion events from the inner download are passed on under this
 * instance as sender, and after completion the inner download is dropped, so each instance runs
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;
using static Torronix.ApciPlus.ApciWrapper.ApciDef;
using Torronix.ApciPlus.Tea2;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using TeaSoftwareDownload = Torronix.ApciPlus.Tea2.SoftwareDownload;
using Fingerprint = Torronix.ApciPlus.Tea2.Fingerprint;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    internal class J1587SoftwareDownload : IJ1587SoftwareDownload, Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ISoftwareDownload
    {
        private readonly IJ1587ParameterPatcher parameterPatcher;
        private Torronix.ApciPlus.Tea2.ISoftwareDownload softwareDownload;
        private static readonly Encoding Utf8Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);
        /// <summary>
        /// Keys come from the last run of digits in each ProgrammingBusSpeed name, so APCI_BAUDRATE_9600
        /// maps from 9600, and a name with no digits maps from 0. Each name must give a distinct
        /// number, or ToDictionary throws when the type is first used.
        /// </summary>
        private static readonly IDictionary<uint, ProgrammingBusSpeed> BaudRates = Enum.GetValues(typeof(ProgrammingBusSpeed))
            .Cast<ProgrammingBusSpeed>()
            .Select(pbs => new
            {
                pbs,
                name = Enum.GetName(typeof(ProgrammingBusSpeed), pbs),
            })
            .Select(b => new
            {
                b,
                value = Regex.Matches(b.name, @"\d+").Cast<Match>().LastOrDefault(),
            })
            .Select(b => new
            {
                BaudRate = !string.IsNullOrWhiteSpace(b.value?.Value) ? Convert.ToUInt32(b.value.Value) : default(uint),
                ProgrammingBusSpeed = b.b.pbs
            }).OrderByDescending(i => i.BaudRate)
            .ToDictionary(key => key.BaudRate, value => value.ProgrammingBusSpeed);
        /// <summary>
        /// Used when low speed is forced and when the unit reports no supported rates.
        /// </summary>
        private const ProgrammingBusSpeed MinimumProgrammingBusSpeed = ProgrammingBusSpeed.APCI_BAUDRATE_9600;

        /// <summary>
        /// Each patch call replaces this list rather than adding to it.
        /// </summary>
        public List<IParameter> FailedParameters { get; private set; } = new List<IParameter>();
        public event EventHandler<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.SoftwareDownloadProgressChangedArgs> ProgressChanged;
        public event EventHandler<Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.SoftwareDownloadAsyncCompletedArgs> AsyncOperationCompleted;

        public J1587SoftwareDownload(IConnection connection, string fingerprint, 
            IDictionary<string, Stream> streamReferences, IJ1587ParameterPatcher parameterPatcher, bool shouldOverrideToLowSpeedProgramming)
        {
            if (streamReferences == null)
                throw new ArgumentNullException(nameof(streamReferences));

            if (parameterPatcher == null)
                throw new ArgumentNullException(nameof(parameterPatcher));

            this.parameterPatcher = parameterPatcher;

            // BuildSoftwarePackage reads and closes every stream here, so the streams can't be
            // reused after construction.
            softwareDownload = new TeaSoftwareDownload(connection)
            {
                DisableBroadcast = false,
                Fingerprint = new Fingerprint(fingerprint),
                SoftwarePackage = BuildSoftwarePackage(streamReferences),
            };

            // Unless low speed is forced, this asks the unit over the connection during
            // construction.
            softwareDownload.ProgrammingBusSpeed = 
                shouldOverrideToLowSpeedProgramming ? MinimumProgrammingBusSpeed : RetrieveProgrammingBusSpeed(softwareDownload);
            softwareDownload.ProgressChanged += SoftwareDownloadOnProgressChanged;
            softwareDownload.AsyncOpCompleted += SoftwareDownloadOnAsyncOpCompleted;
        }

        private void SoftwareDownloadOnProgressChanged(object sender, Torronix.ApciPlus.Tea2.SoftwareDownloadProgressChangedArgs args)
            => ProgressChanged?.Invoke(this, new J1587SoftwareDownloadProgressChangedArgs(args.ProgressPercentage));

        /// <summary>
        /// Completion is passed on before the handlers are detached. After the inner download is
        /// nulled, ExecuteAsync and PatchTransferableParameters have nothing to act on.
        /// </summary>
        private void SoftwareDownloadOnAsyncOpCompleted(object sender, Torronix.ApciPlus.Tea2.SoftwareDownloadAsyncCompletedArgs args)
        {
            AsyncOperationCompleted?.Invoke(this, new J1587SoftwareDownloadAsyncCompletedArgs(args));
            softwareDownload.ProgressChanged -= SoftwareDownloadOnProgressChanged;
            softwareDownload.AsyncOpCompleted -= SoftwareDownloadOnAsyncOpCompleted;
            softwareDownload = null;
        }

        private static ProgrammingBusSpeed RetrieveProgrammingBusSpeed(Torronix.ApciPlus.Tea2.ISoftwareDownload softwareDownload)
        {
            PackageInfo packageInfo = softwareDownload.SoftwarePackage.CheckPackage(softwareDownload.Connection);
            uint[] supportedBaudRates = packageInfo.supportedMswBaudrates;
            if (!supportedBaudRates.Any())
                return MinimumProgrammingBusSpeed;

            // Takes the largest table rate that doesn't exceed the unit's highest reported rate.
            // For example, if the unit reports {125, 500} and the table holds 250 and 500, the key
            // is 500. The numbers are compared as they are, with no unit conversion.
            var key = BaudRates
                .Where(br => br.Key <= supportedBaudRates.Max())
                .Select(br => br.Key).Max();

            return BaudRates[key];
        }

        private static SoftwarePackage BuildSoftwarePackage(IDictionary<string, Stream> packages)
        {
            // Package bytes follow the dictionary's enumeration order, one header-prefixed block
            // per stream.
            return SoftwarePackage.Create(
                packages.
                    Select(p => new
                    {
                        p,
                        softwareContent = GetSoftwareContent(p.Value),
                    }).Select(b => new
                    {
                        b,
                        softwareWithHeader = AddHeaderInformation(b.p.Key, b.softwareContent)
                    })
                    .Select(b => b.softwareWithHeader)
                    .SelectMany(b => b)
                    .ToArray());
        }

        private static byte[] AddHeaderInformation(string headerInformation, byte[] softwareContent)
        {
            string headerInformationString = string.Empty;

            // Content no longer than the header is always prefixed. Only the first
            // headerInformation.Length bytes are decoded, so the check matches whole characters
            // only for single-byte text. With throwOnInvalidBytes set, a multibyte character cut
            // off at that point throws.
            if (softwareContent.Length > headerInformation.Length)
            {
                headerInformationString = Utf8Encoding.GetString(softwareContent, 0, headerInformation.Length);
            }

            // The match ignores case. For a key "ABC", content starting "abc" is returned
            // unchanged; any other content gets "ABC" plus a newline added in front.
            if (headerInformationString.Equals(headerInformation, StringComparison.OrdinalIgnoreCase))
            {
                return softwareContent;
            }

            return Utf8Encoding.GetBytes(headerInformation + Environment.NewLine).Concat(softwareContent).ToArray();
        }

        private static byte[] GetSoftwareContent(Stream packageStream)
        {
            // The stream must be seekable, because it is rewound before reading.
            packageStream.Position = 0;

            var packageContent = new byte[packageStream.Length];
            var byteArrayOffset = 0;
            var bytesRemaining = packageStream.Length > int.MaxValue ? int.MaxValue : (int)packageStream.Length;

            while (bytesRemaining > 0)
            {
                // Read may return fewer bytes than asked for, so the loop continues until the
                // count is reached or the stream ends. If it ends early, the rest of the array
                // stays zero.
                int currentByteCount = packageStream.Read(packageContent, byteArrayOffset, bytesRemaining);

                if (currentByteCount <= 0)
                    break;

                bytesRemaining -= currentByteCount;
                byteArrayOffset += currentByteCount;
            }

            // Closes the caller's stream.
            packageStream.Close();

            return packageContent;
        }

        public void ExecuteAsync()
            => softwareDownload.ExecuteAsync(null);

        public void PatchTransferableParameters(IEnumerable<IParameter> apciParameters)
        {
            if (apciParameters == null)
            {
                return;
            }

            // The list is made once, so the sequence is enumerated a single time.
            var apciParametersArray = apciParameters.ToList();

            // A null or empty input leaves FailedParameters as it was.
            if (!apciParametersArray.Any())
            {
                return;
            }

            FailedParameters = parameterPatcher.PatchParametersOnSoftwarePackage(softwareDownload, apciParametersArray);
        }
    }
}
