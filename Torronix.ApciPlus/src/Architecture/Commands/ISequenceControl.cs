using System.Net;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Settings for a software download. UseDoipForProgrammingStep chooses DoIP over CAN, and in
    /// that case TcpIpForDoipProgrammingStep is the address used for the programming step.
    /// IncludePreProgrammingStep switches all nodes to programming mode first, and
    /// ContinueDespiteError keeps the download going after errors.
    /// </summary>
    public interface ISequenceControl
    {
        /// <summary>
        ///The bus speed to use for programming.
        /// </summary>
        ProgrammingBusSpeed ProgrammingBusSpeed { get; set; }

        /// <summary>
        /// Determines if we use DoIP or CAN for programming step.
        /// </summary>
        bool UseDoipForProgrammingStep { get; set; }

        /// <summary>
        /// Determines if a pre-programming step is included, where all nodes are switched to programming mode.
        /// </summary>
        bool IncludePreProgrammingStep { get; set; }

        /// <summary>
        /// Determines if software download task should continue even in case of errors.
        /// </summary>
        bool ContinueDespiteError { get; set; }

        /// <summary>
        /// Tcp/Ip address used for DoIP communication.
        /// </summary>
        IPAddress TcpIpForDoipProgrammingStep { get; set; }
    }
}
