/*
 * Prepares and runs a software download to one node: the constructor fixes the fingerprint and
 * sequence options, AddPackage builds packages from XML, and ExecuteAsync starts the run. Each
 * package is created with this object as its stream source, so the stream references named in the
 * XML are fetched through GetStream. Progress and completion events from the inner download are
 * rewrapped and raised by this object. Packages must be added before ExecuteAsync, and after
 * completion the inner download is dropped, so the instance cannot be reused.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Torronix.Apis.Logging;
    using Torronix.Apis.Domain.Products;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
    using Torronix.ApciPlus.Architecture;
    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
    using Torronix.ApciPlus.Architecture.Entities;
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Tea2Plus.Commands;
    using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
    using Torronix.ApciPlus.Tea2Plus.Entities;
    using Torronix.ApciPlus.Utilities;
    using Torronix.ApciPlus.Tea2Plus;

    internal class Iso15765SoftwareDownload : IIso15765SoftwareDownload, Infrastructure.Messages.Common.ISoftwareDownload, IDataStreamSource
    {
        #region Constants

        /// <summary>
        /// The constructor takes no bus speed, so every download created here uses this speed.
        /// </summary>
        private const ProgrammingBusSpeed DefaultProgrammingBusSpeed = ProgrammingBusSpeed.Spb500;

        #endregion

        #region Fields

        private readonly Node node;
        private readonly IDictionary<string, Stream> streamReferences;
        /// <summary>
        /// Not readonly because the completion handler sets it to null; calling AddPackage or
        /// ExecuteAsync after completion fails on that null.
        /// </summary>
        private Tea2PlusSoftwareDownload softwareDownload;
        private readonly IDataSource securityData;

        #endregion

        #region Constructors and Destructors

        public Iso15765SoftwareDownload(
            IConnection connection,
            Node node,
            string fingerPrint,
            IDictionary<string, Stream> streamReferences,
            bool includePreProgrammingStep,
            bool continueDespiteError,
            bool useDoipForProgrammingStep,
            IDataSource dataSource)
        {
            // Whitespace-only fingerprints are rejected as well as null or empty ones.
            if (string.IsNullOrWhiteSpace(fingerPrint))
            {
                throw new ArgumentException("Empty value not allowed.", "fingerPrint");
            }

            this.node = node ?? throw new ArgumentNullException("node");
            this.streamReferences = streamReferences;
            // The specification starts empty, and AddPackage fills its package set before
            // ExecuteAsync runs.
            softwareDownload = new Tea2PlusSoftwareDownload(connection)
            {
                Specification = new DownloadSpecification(),
                SequenceControl =
                    new Tea2PlusSoftwareDownload.AdvancedSequenceControl
                    {
                        IncludePreProgrammingStep = includePreProgrammingStep,
                        ContinueDespiteError = continueDespiteError,
                        UseDoipForProgrammingStep = useDoipForProgrammingStep,
                        ProgrammingBusSpeed = DefaultProgrammingBusSpeed 
                    },
                Fingerprint = new Fingerprint(fingerPrint)
            };

            this.softwareDownload.ProgressChanged += this.SoftwareDownloadProgressChanged;
            this.softwareDownload.AsyncOpCompleted += this.SoftwareDownloadAsyncOpCompleted;
            this.securityData = dataSource;
            Async.CallingContext = null;
        }

        #endregion

        private void SoftwareDownloadProgressChanged(object sender, ISoftwareDownloadProgressChangedArgs args)
        {
            // Only the percentage is carried over, and the sender becomes this object rather than
            // the inner download.
            this.ProgressChanged?.Invoke(this, new Iso15765SoftwareDownloadProgressChangedArgs(args.ProgressPercentage));
        }

        private void SoftwareDownloadAsyncOpCompleted(object sender, ISoftwareDownloadAsyncCompletedArgs args)
        {
            // The completion event is raised before unsubscribing, so listeners run while the
            // inner download is still referenced.
            this.AsyncOperationCompleted?.Invoke(this, new Iso15765SoftwareDownloadAsyncCompletedArgs(args, this.node));

            this.softwareDownload.ProgressChanged -= this.SoftwareDownloadProgressChanged;
            this.softwareDownload.AsyncOpCompleted -= this.SoftwareDownloadAsyncOpCompleted;
            this.softwareDownload = null;
        }

        #region Implementation of ISoftwareDownload

        public event EventHandler<Infrastructure.Messages.Common.SoftwareDownloadProgressChangedArgs> ProgressChanged;

        public event EventHandler<Infrastructure.Messages.Common.SoftwareDownloadAsyncCompletedArgs> AsyncOperationCompleted;

        #endregion

        #region Implementation of IIso15765SoftwareDownload

        public void AddPackage(string programmingSpecificationXml)
        {
            // Whitespace-only XML also raises ArgumentNullException, not ArgumentException.
            if (string.IsNullOrWhiteSpace(programmingSpecificationXml))
            {
                throw new ArgumentNullException("programmingSpecificationXml");
            }

            // Only nodes identified by name are accepted, and the package is then addressed by the
            // node's physical address instead.
            if (!(this.node.NodeId is NodeNameId))
            {
                throw new ArgumentException(string.Format("Expected Tea2PlusNode: '{0}'.", this.node), "node");
            }

            Tea2PlusNode teaNode = new Tea2PlusNode(new Tea2PlusNodeId(this.node.PhysicalAddress));
            // Passing this as the stream source means the package's stream ids must be keys in the
            // stream references dictionary.
            SoftwarePackage package = SoftwarePackage.CreateFromXml(programmingSpecificationXml, this, string.Empty);
            package.SecurityData = new ApciOnlineStorageClientData.OnlineFlashLoginData(this.securityData
                as ApciOnlineStorageClientData.OnlineDataSource,
                this.node.Modules.Where(n => n.Type == Domain.Products.ModuleType.R)
                    .Select(m => m.PartNumber)
                    .FirstOrDefault());
            softwareDownload.Specification.Packages.Add(teaNode, package);
        }

        public void ExecuteAsync()
        {
            softwareDownload.ExecuteAsync(null);
        }

        #endregion

        #region Implementation of IDataStreamSource

        public Stream GetStream(string streamId)
        {
            // Checking the key first gives an ArgumentException that names the missing id, instead
            // of a KeyNotFoundException from the indexer.
            if (!this.streamReferences.ContainsKey(streamId))
            {
                throw new ArgumentException("StreamId not found in Stream References: '" + streamId + "'.", "streamId");
            }

            return this.streamReferences[streamId];
        }

        #endregion
    }
}
