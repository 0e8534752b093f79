/*
 * Value-conflict form of the parameter failure exception. The APCI constructor hands the
 * conflicting node parameters to the base for conversion, while the dictionary constructor
 * installs already converted entries and keeps the default message.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Parameters;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class ParameterValueConflictException : ParameterFailedException
    {        public ParameterValueConflictException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Stores the caller's dictionary itself, so later changes the caller makes to it show
        /// through.
        /// </summary>
        public ParameterValueConflictException(Dictionary<NodeId, Parameter> nodeToParameters)
        {
            this.NodeToParameters = nodeToParameters;
        }

        public ParameterValueConflictException(string message, ApciPlus.Error.ParameterValueConflictException apciException, List<Node> sourceNodes = null)
            : base(message, apciException, sourceNodes, apciException.NodeParameters)
        {
        }
    }
}
