/*
 * Sets out a command that defines a dynamic data identifier on one node, along with its completion
 * and progress delegates. It runs either synchronously through Execute or asynchronously through
 * ExecuteAsync, whose completion and progress events are AsyncOpCompleted and ProgressChanged. The
 * node is passed in through SetNode rather than a property.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2Plus.Commands.DefineDynamicDataIdentifierRequest;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public delegate void DefineDynimicDataIdentifierCompletedEvent(object sender, DefineDynamicDataIdentifier.IDefineDynimicDataIdentifierCompletedEventArgs args);
    public delegate void DefineDynamicDataIdentifierProgressChangedEvent(object sender, DefineDynamicDataIdentifier.IDefineDynamicDataIdentifierProgressChangedEventArgs args);


    public interface IDefineDynamicDataIdentifierRequest : ICommand
    {
        void SetNode(INode node);

        void ExecuteAsync(object userState);

        IDefineDynamicDataIdentifierResult Execute();

        IConnection Connection { get; set; }

        IList<IDataSource> DataSources { get; }
        
        /// <summary>
        /// DDDID is 16 bits wide here, while the periodic data read request uses a byte.
        /// </summary>
        UInt16 DDDID { get; set; }

        event DefineDynimicDataIdentifierCompletedEvent AsyncOpCompleted;

        event DefineDynamicDataIdentifierProgressChangedEvent ProgressChanged;

        List<IRangedParameter> RangedParameter { get; }
    }
}
