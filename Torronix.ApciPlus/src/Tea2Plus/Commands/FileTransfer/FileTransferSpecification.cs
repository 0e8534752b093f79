/*
 * Holds the file entities for a transfer, starting as an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.FileTransfer;

namespace Torronix.ApciPlus.Tea2Plus.Commands.FileTransfer
{
	public class FileTransferSpecification : IFileTransferSpecification
	{
	    private List<IFileTransferEntity> files;

	    /// <summary>
        /// Default constructor
        /// </summary>
        public FileTransferSpecification()
		{
			Files = new IFileTransferEntity[0];
		}

		public IEnumerable<IFileTransferEntity> Files
		{
			get { return files; }
			// ToList copies the given sequence, so later changes to the source do not reach this
			// list. A null value throws ArgumentNullException.
			set { this.files = value.ToList(); }
		}


	}
}
