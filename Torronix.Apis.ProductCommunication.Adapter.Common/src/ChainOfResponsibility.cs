/*
 * Links nodes, each holding a two-argument predicate, into a chain that runs from the node Execute
 * is called on. Each node runs its function, then passes control to its successor unless the
 * function returned true and the node was built to stop on success. Arguments are either fixed per
 * node at construction or supplied to Execute(param1, param2), which then hands the same pair down
 * the rest of the chain.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    public sealed class ChainOfResponsibility<T1, T2>
        where T1 : class
        where T2 : class
    {
        private readonly Func<T1, T2, bool> functionToExecute = (x, y) => false;

        private T1 paramT1;
        private T2 paramT2;

        public ChainOfResponsibility(Func<T1, T2, bool> function, bool stopChainOnSuccessfulExecution = false)
            : this(default(T1), default(T2), function, stopChainOnSuccessfulExecution)
        {
        }

        private readonly bool stopChainOnSuccessfulExecution;

        public ChainOfResponsibility(T1 param1, T2 param2, Func<T1, T2, bool> function, bool stopChainOnSuccessfulExecution = false)
        {
            paramT1 = param1;
            paramT2 = param2;
            functionToExecute = function ?? throw new ArgumentNullException(nameof(function));
            this.stopChainOnSuccessfulExecution = stopChainOnSuccessfulExecution;
            parametersProvidedAtCreationTime = true;
            Root = this;
        }

        private ChainOfResponsibility<T1, T2> chainOfResponsibilityNext;

        public ChainOfResponsibility<T1, T2> SetNext(ChainOfResponsibility<T1, T2> next)
        {
            chainOfResponsibilityNext = next;
            // Only the direct successor gets this Root; nodes already linked behind it keep the
            // Root they had.
            chainOfResponsibilityNext.SetRoot(Root);
            return chainOfResponsibilityNext;
        }

        private void SetRoot(ChainOfResponsibility<T1, T2> root)
        {
            Root = root;
        }

        public ChainOfResponsibility<T1, T2> Root { get; private set; }

        private bool parametersProvidedAtCreationTime;

        public void Execute()
        {
            var successfulExecution = functionToExecute(paramT1, paramT2);
            if (successfulExecution && stopChainOnSuccessfulExecution)
            {
                return;
            }
            // Once Execute(param1, param2) has run on a node, this flag stays false, so later
            // parameterless calls still forward the last pair passed in.
            if (parametersProvidedAtCreationTime)
            {
                chainOfResponsibilityNext?.Execute();
            }
            else
            {
                chainOfResponsibilityNext?.Execute(paramT1, paramT2);
            }
        }

        public void Execute(T1 paramT1, T2 paramT2)
        {
            this.paramT1 = paramT1;
            this.paramT2 = paramT2;
            parametersProvidedAtCreationTime = false;
            Execute();
        }
    }
}
