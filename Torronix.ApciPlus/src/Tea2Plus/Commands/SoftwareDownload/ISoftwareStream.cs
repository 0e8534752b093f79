/*
 * Wraps a disposable software stream with its length, uncompressed size and data format
 * identifier; IVerifiable offers a Verify step.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload
{
    using System;
    using System.IO;

    internal interface ISoftwareStream : IDisposable
    {
        long Length { get; }

        long UncompressedSize { get; }

        byte DataFormatIdentifier { get; }

        Stream Stream { get; }
    }

    internal interface IVerifiable
    {
        void Verify();
    }
}
