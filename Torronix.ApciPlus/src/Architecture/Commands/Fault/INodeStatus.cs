/*
 * INodeStatus adds an exception to INodable; INodeProgress extends it with a percentage, so every
 * progress entry also carries an error.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands.Fault
{
    public interface INodeStatus : INodable
    {
        Exception Error { get; }
    }

    public interface INodeProgress : INodeStatus
    {
        int ProgressPercentage { get; }
    }
}
