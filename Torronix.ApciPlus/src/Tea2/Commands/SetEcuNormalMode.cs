/*
 * Brings a Tea2 (J1587) ECU back to normal mode (leaves the programming or login mode it was put
 * in). The result tells whether the ECU's login status could not be known.
 */
using System;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.SetEcuNormalMode;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// The command is run either on the caller's thread through Execute or on its own CommandThread
    /// through ExecuteAsync, and both go through Run, so the driver call and its single progress
    /// report are the same either way.
    /// </summary>
    public class SetEcuNormalMode : ISetEcuNormalMode
    {
        private readonly CommandThread thread = new CommandThread("Tea2 set ECU normal mode");

        /// <summary>
        /// The constructor asks for a Tea2Node, but Node is an INode and SetNode can replace it
        /// with any node; whether it fits is only checked when Run starts.
        /// </summary>
        public SetEcuNormalMode(IConnection connection, Tea2Node node)
        {
            Connection = connection;
            Node = node;
            // Every new command starts at the lowest command-thread priority; callers raise it
            // through the setter before executing.
            Priority = CommandThread.LowestPriority;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public INode Node { get; set; }

        public event SetEcuNormalModeAsyncCompletedEvent AsyncOpCompleted;

        public event SetEcuNormalModeProgressChangedEvent ProgressChanged;

        public void SetNode(INode node)
        {
            Node = node;
        }

        public ISetEcuNormalModeResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) => AsyncOpCompleted?.Invoke(this, new SetEcuNormalModeAsyncCompletedArgs(results, error, cancelled, userState)));
        }

        /// <summary>
        /// CancelAsync only asks the command thread to cancel; Run makes one driver call and never
        /// checks for cancellation itself.
        /// </summary>
        public void CancelAsync()
        {
            thread.Cancel();
        }

        /// <summary>
        /// Run needs Node to be an ITea2Node, because only its MID addresses the ECU; a null node
        /// or another kind fails with InvalidOperationException before the driver is called.
        /// </summary>
        private ISetEcuNormalModeResults Run(object userState)
        {
            IApciService service = CommandService.Get(Connection, this);
            var node = Node as ITea2Node ?? throw new InvalidOperationException("Set ECU normal mode has no Tea2 node.");
            // The driver's out flag is passed unchanged into the result.
            service.SetEcuNormalMode(node.Mid, CommandService.GetComProps(Connection), out bool loginStatusUnknown);
            // Progress is reported once, at 100, after the driver returns; on the synchronous path
            // the user state is null.
            ProgressChanged?.Invoke(this, new SetEcuNormalModeProgressChangedArgs(100, userState));
            return new SetEcuNormalModeResults(loginStatusUnknown);
        }
    }

    public class SetEcuNormalModeResults : ISetEcuNormalModeResults
    {
        public SetEcuNormalModeResults(bool loginStatusUnknown)
        {
            LoginStatusUnknown = loginStatusUnknown;
        }

        public bool LoginStatusUnknown { get; }
    }
}
