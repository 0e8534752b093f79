/*
 * A programming result that is itself the list of exceptions: a null sequence gives an empty
 * result, and Exceptions returns the list itself.
 */
using System;
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Extensions
{
    internal class Iso15765ProgrammingResult : List<Exception>, IProgrammingResult
    {
        internal Iso15765ProgrammingResult(IEnumerable<Exception> exceptions)
        {
            if(exceptions == null) return;
            AddRange(exceptions);
        }

        public IEnumerable<Exception> Exceptions => this;
    }
}
