/*
 * Defines exceptions that wrap an inner error together with the parameter, the node or the
 * monitored parameter it concerns, and build their message from the string forms of those values.
 * ParameterNodeException reuses the base constructor that takes two ids but accepts its arguments
 * with the parameter first and the node second, so callers must follow that order.
 * ParameterMonitoringException also records a time value supplied by the caller.
 */
using System;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Error
{
    public class ParameterException : Exception
    {
        public ParameterException(IParameterId parameterId, Exception error)
            : base(CreateMsg(parameterId), error)
        {
            ParameterId = parameterId;
        }

        /// <summary>
        /// Only this constructor sets NodeId; with the one-id constructor NodeId stays null, so
        /// handlers should check it before use.
        /// </summary>
        public ParameterException(INodeId nodeId, IParameterId parameterId, Exception error)
            : base(CreateMsg(nodeId, parameterId), error)
        {
            NodeId = nodeId;
            ParameterId = parameterId;
        }

        private static string CreateMsg(IParameterId id)
        {
            return $"Error for parameter {id}.";
        }

        private static string CreateMsg(INodeId nodeId, IParameterId id)
        {
            return $"Error for parameter {id} on node {nodeId}.";
        }

        public IParameterId ParameterId { get; private set; }

        public INodeId NodeId { get; private set; }
    }

    public class ParameterNodeException : ParameterException
    {
        /// <summary>
        /// Passes the ids on in node-then-parameter order, because that is the order the base
        /// signature expects.
        /// </summary>
        internal ParameterNodeException(IParameterId parameterId, INodeId nodeId, Exception error)
            : base(nodeId, parameterId, error)
        {
        }
    }

    public class ParameterMonitoringException : Exception
    {
        /// <summary>
        /// The message is built from parameter.Id inside the base call, before the body stores
        /// Parameter.
        /// </summary>
        internal ParameterMonitoringException(IParameter parameter, Exception error, long time)
            : base(CreateMsg(parameter.Id), error)
        {
            Parameter = parameter;
            Time = time;
        }

        private static string CreateMsg(IParameterId id)
        {
            return $"Error for parameter {id}.";
        }

        public IParameter Parameter { get; private set; }

        /// <summary>
        /// Stored exactly as passed; nothing in this class fixes its unit.
        /// </summary>
        public long Time { get; private set; }
    }
}
