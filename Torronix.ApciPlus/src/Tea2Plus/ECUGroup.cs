using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus
{
    /// <summary>
    /// A logical grouping concept of nodes. Can use each group to control the monitoring of the parameters in the group.
    /// </summary>
    [Serializable]
    public class DiagnosticObjectGroup
    {
        /// <summary>
        /// Caption is kept as a text property value, and a null one makes the Caption getter throw.
        /// </summary>
        internal ITextPropertyValue caption;

        public DiagnosticObjectGroup(string id, string type, ITextPropertyValue caption)
        {
            Id = id;
            Type = type;
            this.caption = caption;
        }

        public string Id { get; private set; }

        public string Type { get; private set; }

        public string Caption => caption.ToString();

        public bool AreTextsTranslated { get; set; }

        /// <summary>
        /// Passes the same caption, so reading Caption on the copy returns the original text.
        /// </summary>
        public DiagnosticObjectGroup Clone()
        {
            return new DiagnosticObjectGroup(Id, Type, caption);
        }

        #region Overrides

        /// <summary>
        /// Identity is Id alone, and Type, caption and translation state are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DiagnosticObjectGroup;
            if (other == null)
            {
                return false;
            }

            return Id == other.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id;
        }

        #endregion
    }

    /// <summary>
    /// A collection of <seealso cref="DiagnosticObjectGroup"/> objects.
    /// </summary>
    [Serializable]
    public class DiagnosticObjectGroupCollection : IEnumerable<DiagnosticObjectGroup>
    {
        private readonly List<DiagnosticObjectGroup> groups;

        /// <summary>
        /// Copies the source into a new list, and a null source gives an empty collection.
        /// </summary>
        public DiagnosticObjectGroupCollection(IEnumerable<DiagnosticObjectGroup> groups)
        {
            this.groups = groups != null
                              ? groups.ToList()
                              : new List<DiagnosticObjectGroup>();
        }

        /// <summary>
        /// A call with no arguments yields an empty collection.
        /// </summary>
        public DiagnosticObjectGroupCollection(params DiagnosticObjectGroup[] groups)
            : this((IEnumerable<DiagnosticObjectGroup>) groups) {}

        public int Count => groups.Count;

        /// <summary>
        /// Adds a group to the collection.
        /// </summary>
        /// <param name="item"> Group to be added</param>
        public DiagnosticObjectGroup Add(DiagnosticObjectGroup item)
        {
            // Duplicates are accepted, and a repeated Id then makes the string indexer throw.
            groups.Add(item);
            return item;
        }

        /// <summary>
        /// Get DiagnosticObjectGroup by Index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public DiagnosticObjectGroup this[int index] => groups[index];

        /// <summary>
        /// Get DiagnosticObjectGroup by Id
        /// </summary>
        /// <param name="id">
        /// Id of the group</param>
        /// <returns>DiagnosticObjectGroup that was found</returns>
        /// <exception cref="InvalidOperationException">No element satisfies the condition in predicate.-or-more than one element satisfies the condition in predicate.</exception>
        public DiagnosticObjectGroup this[string id]
            => groups.Single(g => g.Id.Equals(id));

        /// <summary>
        /// A group whose Type is null throws here.
        /// </summary>
        public DiagnosticObjectGroupCollection GetGroupsByType(string type)
        {
            return new DiagnosticObjectGroupCollection(groups.Where(g => g.Type.Equals(type)));
        }

        #region Implementation of IEnumerable<DiagnosticGroup>

        public IEnumerator<DiagnosticObjectGroup> GetEnumerator()
        {
            return groups.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Checks if a group with the given id is contained in the collection
        /// </summary>
        /// <param name="groupId"> id to check</param>
        /// <returns></returns>
        public bool Contains(string groupId)
        {
            return groups.Any(g => g.Id == groupId);
        }

        /// <summary>
        /// Creates a copy of the collection with copies of the groups. Captions are shared with the originals.
        /// </summary>
        /// <returns></returns>
        public DiagnosticObjectGroupCollection Clone()
        {
            // The copies share the captions of the originals, as DiagnosticObjectGroup.Clone shows.
            return new DiagnosticObjectGroupCollection(groups.Select(x => x.Clone()).ToArray());
        }

        #region Overrides

        /// <summary>
        /// Joins the Ids with commas, so groups "a" and "b" give "a,b" and an empty collection
        /// gives "".
        /// </summary>
        public override string ToString()
        {
            var counter = 0;
            var retVal = new StringBuilder();

            foreach (var group in groups)
            {
                if (counter++ > 0)
                {
                    retVal.Append(',');
                }
                retVal.Append(group.ToString());
            }

            return retVal.ToString();
        }
        #endregion
    }
}
