/*
 * Progress report for a node request that carries the nodes passed in, along with the percentage
 * and user state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands.NodeRequest
{
    public class NodeRequestProgressChangedArgs : ProgressChangedEventArgs, INodeRequestProgressChangedArgs
    {
        private List<INode> nodes;

        internal NodeRequestProgressChangedArgs(List<INode> nodes, Int32 progressPercentage, Object userState) 
            : base(progressPercentage, userState)
        {
            // The list is kept by reference, so Nodes returns the caller's own list and changes
            // made on either side are visible to both.
            this.nodes = nodes;
        }

        public List<INode> Nodes
        {
            get { return nodes; }
        }

        #region INodeRequestProgressChangedArgs Members

        Int32 INodeRequestProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object INodeRequestProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }

        #endregion
    }
}
