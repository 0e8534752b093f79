/*
 * Holds the settings that steer a programming sequence: bus speed, whether to go on after an
 * error, whether to include a pre-programming step, and whether and where to use DoIP. It is a
 * plain mutable holder whose properties pass values straight through with no checks.
 */
using System.Net;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public class SequenceControl : ISequenceControl
    {
        /// <summary>
        /// Left at the enum's default value unless a constructor that takes a bus speed sets it, or
        /// the property is assigned.
        /// </summary>
        private ProgrammingBusSpeed programmingBusSpeed;
        private bool continueDespiteError;
        private bool useDoipForProgrammingStep;
        /// <summary>
        /// No constructor sets this, so it stays null until the property is assigned.
        /// </summary>
        private IPAddress tcpIpForDoipProgrammingStep;
        /// <summary>
        /// Starts as true, so any constructor that takes no includePreProgrammingStep argument
        /// keeps the pre-programming step on, the bus-speed constructor among them.
        /// </summary>
        private bool includePreProgrammingStep = true;

        /// <summary>
        /// Gives pre-programming on, both other flags false, the default bus speed and a null DoIP
        /// address.
        /// </summary>
        public SequenceControl()
        {
        }

        /// <summary>
        /// Copies the error, pre-programming, bus-speed and DoIP-flag settings from another
        /// ISequenceControl. other must not be null, since its properties are read directly.
        /// </summary>
        internal SequenceControl(ISequenceControl other)
        {
            ContinueDespiteError = other.ContinueDespiteError;
            IncludePreProgrammingStep = other.IncludePreProgrammingStep;
            ProgrammingBusSpeed = other.ProgrammingBusSpeed;
            UseDoipForProgrammingStep = other.UseDoipForProgrammingStep;
        }

        public SequenceControl(ProgrammingBusSpeed programmingBusSpeed)
        {
            this.programmingBusSpeed = programmingBusSpeed;
        }

        public SequenceControl(bool includePreProgrammingStep)
        {
            this.includePreProgrammingStep = includePreProgrammingStep;
        }

        public SequenceControl(bool includePreProgrammingStep, ProgrammingBusSpeed programmingBusSpeed)
        {
            this.includePreProgrammingStep = includePreProgrammingStep;
            this.programmingBusSpeed = programmingBusSpeed;
        }

        public ProgrammingBusSpeed ProgrammingBusSpeed
        {
            get
            {
                return programmingBusSpeed;
            }
            set
            {
                programmingBusSpeed = value;
            }
        }

        public bool UseDoipForProgrammingStep
        {
            get
            {
                return useDoipForProgrammingStep;
            }
            set
            {
                useDoipForProgrammingStep = value;
            }
        }

        public IPAddress TcpIpForDoipProgrammingStep
        {
            get
            {
                return tcpIpForDoipProgrammingStep;
            }
            set
            {
                tcpIpForDoipProgrammingStep = value;
            }
        }

        public bool IncludePreProgrammingStep
        {
            get
            {
                return includePreProgrammingStep;
            }
            set
            {
                includePreProgrammingStep = value;
            }
        }

        public bool ContinueDespiteError
        {
            get
            {
                return continueDespiteError;
            }
            set
            {
                continueDespiteError = value;
            }
        }
    }
}
