/*
 * A file transfer specification is a sequence of entries, each pairing a tester file path with a
 * server file path; IFileTransferControl separately holds the DoIP switch and its IP address.
 */
using System.Collections.Generic;
using System.Net;

namespace Torronix.ApciPlus.Architecture.Commands.FileTransfer
{
	public interface IFileTransferSpecification
	{
		IEnumerable<IFileTransferEntity> Files { get; }
	}

	public interface IFileTransferControl
	{
		bool UseDoip { get; }

		IPAddress TcpIpForDoip { get; }
	}

	public interface IFileTransferEntity
	{
		string TesterFilePath { get; }
		string ServerFilePath { get; }
	}
}
