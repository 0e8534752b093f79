/*
 * Sets out a periodic data read from one node. Unlike most commands here it has no Execute, so
 * results arrive only through AsyncOpCompleted and ProgressChanged after ExecuteAsync, and its
 * DDDID is one byte wide.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;


namespace Torronix.ApciPlus.Architecture.Commands
{
    public interface IReadPeriodicDataRequest : ICommand
    {
        void SetNode(INode node);

        void ExecuteAsync(object userState);

        IConnection Connection { get; set; }

        byte DDDID { get; set; }

        ReadPeriodicDataSpeed ReadPeriodicDataSpeed { get; set; }

        event ReadPeriodicDataCompletedEvent AsyncOpCompleted;

        event ReadPeriodicDataProgressChangedEvent ProgressChanged;
    }
}
