namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    using System.Collections.Generic;
    using System;
    using System.Linq;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;

    /// <inheritdoc/>
    internal sealed class TreeNode<T> : TreeNodeBase where T : class
    {
        /// <inheritdoc/>
        public TreeNode(TreeNodeBase parent, T context) : base(parent)
        {
            // The context is stored as an object, and callers have to cast it back to T.
            Context = context;
        }
    }

    /// <summary>
    /// Tree node base class.
    /// </summary>
    internal abstract class TreeNodeBase : IEnumerable<TreeNodeBase>
    {
        /// <summary>
        /// The node used as parent of root nodes.
        /// </summary>
        public static readonly TreeNodeBase MarkedAsRootNode;

        /// <summary>
        /// Gets the context in this tree node.
        /// </summary>
        public object Context { get; protected set; }

        /// <summary>
        /// The tree node identifier.
        /// </summary>
        public Guid Identifier { get; protected set; } = Guid.NewGuid();

        /// <summary>
        /// The enumerator walks these direct children and never includes the node itself.
        /// </summary>
        protected readonly List<TreeNodeBase> children = new List<TreeNodeBase>();

        protected TreeNodeBase(TreeNodeBase parent)
        {
            // Passing MarkedAsRootNode as the parent makes IsRoot true. That field is never
            // assigned, so it is null, and any node with a null parent also counts as a root.
            Parent = parent;
        }

        /// <summary>
        /// Get the owning parent or the marked-as-root node.
        /// </summary>
        public TreeNodeBase Parent { get; protected set; }

        /// <summary>
        /// Get all children of a tree node.
        /// </summary>
        public IEnumerable<TreeNodeBase> Children { get { return children; } }

        /// <summary>
        /// Add a child to a node at the specified the index position in the children collection.
        /// </summary>
        /// <param name="childNode">The child node that is being added.</param>
        /// <param name="index">The index to add the new child to.</param>
        /// <returns>Returns this node.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the index is invalid.</exception>
        /// <exception cref="ArgumentNullException">If the child node is null</exception>
        protected virtual TreeNodeBase Add(TreeNodeBase childNode, int index)
        {
            childNode.ArgumentNullExceptionOnNull(nameof(childNode));
            ThrowExceptionIfNegativeValue(index, GetType().FullName + ".Add");

            // The parent is set before the insert and the child is not removed from any earlier
            // parent, so adding a node twice lists it under both parents.
            childNode.Parent = this;
            // An index past the end appends instead of throwing. For example, index 10 with 2
            // children adds the child at position 2.
            if (index > children.Count - 1)
            {
                children.Add(childNode);
                return this;
            }

            children.Insert(index, childNode);
            return this;
        }

        /// <summary>
        /// Add a child to a node in the child collection in the last index position.
        /// </summary>
        /// <param name="childNode">The child node being added.</param>
        /// <returns>This node.</returns>
        /// <exception cref="ArgumentNullException">If the child node is null</exception>
        public virtual TreeNodeBase AddChild(TreeNodeBase childNode)
        {
            // Appends at the end of the children list.
            return Add(childNode, children.Count);
        }

        /// <summary>
        /// Generates a collection on all branches currently in the tree linked as descendants to this tree node.
        /// </summary>
        public virtual IEnumerable<TreeNodeBase> Descendants
        {
            get { return MeAndDescendants; }
        }

        /// <summary>
        /// Generates a collection on all branches current in the tree linked as descendants to this tree node.
        /// </summary>
        protected virtual IEnumerable<TreeNodeBase> MeAndDescendants
        {
            // this.Concat enumerates the node's children and not the node itself, because of
            // GetEnumerator. Each child therefore appears once from this call and once more
            // through its own recursion.
            get { return this.Concat(children.SelectMany(c => c.MeAndDescendants)); }
        }

        /// <summary>
        /// True when the tree node is the root (equal to forest parent).
        /// </summary>
        public bool IsRoot { get { return Parent == MarkedAsRootNode; } }

        /// <summary>
        /// Validator that throws a <seealso cref="ArgumentOutOfRangeException" /> 
        /// when the supplied index is out of range for the children collection of this node.
        /// </summary>
        /// <param name="index">The index to validate.</param>
        /// <param name="caller">The caller of this method, used when composing exception message.</param>
        protected void ThrowExceptionIfChildrenCollectionOutOfRange(int index, string caller)
        {
            // Unlike Add, this check rejects an index equal to the count, so it only accepts
            // positions that already exist.
            if (index < 0 || index > children.Count - 1)
            {
                throw new ArgumentOutOfRangeException(
                    $"{caller} - Provided index is out of range: {index}. Current Valid Index Range: min=0 & max={children.Count - 1}");
            }
        }

        /// <summary>
        /// Validates and throws an <seealso cref="ArgumentOutOfRangeException" />, when supplied value is less than zero.
        /// </summary>
        /// <param name="index">The index to validate</param>
        /// <param name="caller">The caller of this method, used when composing the exception message.</param>
        protected static void ThrowExceptionIfNegativeValue(int index, string caller)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException(
                    $"{caller} - Provided index value is out of range: {index}. Negative value (x < 0) is not allowed for this operation.");
        }

        /// <summary>
        /// Gets an enumerator for provided collection and returns the collection as a enumerator object.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerator<TreeNodeBase> GetEnumerator()
        {
            // Only the direct children are enumerated.
            return children.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
