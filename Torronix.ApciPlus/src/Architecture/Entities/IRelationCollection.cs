/*
 * Declares a collection of Relation items. GetRelations looks items up by parameter code, and the
 * remaining members have signatures that match List<Relation>.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Entities
{
  public interface IRelationCollection
  { 
    /// <summary>
    /// GetRelations is the only member keyed by a parameter code; every other lookup goes by index,
    /// item or predicate.
    /// </summary>
    Relation[] GetRelations(String parameterCode);

    String ToString();

    /// <summary>
    /// Capacity can be set, as on List&lt;T&gt;, where a value below Count throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    int Capacity { get; set; }

    int Count { get; }

    Relation this[int index] { get; set; }

    void Add(Relation item);

    void AddRange(IEnumerable<Relation> collection);

    /// <summary>
    /// These signatures match List&lt;T&gt;.BinarySearch, which expects a sorted range and returns
    /// the bitwise complement of the insertion point when no item matches.
    /// </summary>
    int BinarySearch(Relation item);

    int BinarySearch(Relation item, IComparer<Relation> comparer);

    int BinarySearch(int index, int count, Relation item, IComparer<Relation> comparer);

    void Clear();

    bool Contains(Relation item);

    void CopyTo(Relation[] array);

    void CopyTo(Relation[] array, int arrayIndex);

    void CopyTo(int index, Relation[] array, int arrayIndex, int count);

    bool Exists(Predicate<Relation> match);

    Relation Find(Predicate<Relation> match);

    List<Relation> FindAll(Predicate<Relation> match);

    int FindIndex(int startIndex, int count, Predicate<Relation> match);

    int FindIndex(int startIndex, Predicate<Relation> match);

    int FindIndex(Predicate<Relation> match);

    Relation FindLast(Predicate<Relation> match);

    int FindLastIndex(int startIndex, int count, Predicate<Relation> match);

    int FindLastIndex(int startIndex, Predicate<Relation> match);

    int FindLastIndex(Predicate<Relation> match);

    /// <summary>
    /// Only a List&lt;Relation&gt; can produce List&lt;Relation&gt;.Enumerator, so an
    /// implementation must hold one, and foreach over the interface binds to this method by
    /// pattern.
    /// </summary>
    List<Relation>.Enumerator GetEnumerator();

    List<Relation> GetRange(int index, int count);

    int IndexOf(Relation item);

    int IndexOf(Relation item, int index);

    int IndexOf(Relation item, int index, int count);

    void Insert(int index, Relation item);

    void InsertRange(int index, IEnumerable<Relation> collection);

    int LastIndexOf(Relation item);

    int LastIndexOf(Relation item, int index);

    int LastIndexOf(Relation item, int index, int count);

    bool Remove(Relation item);

    int RemoveAll(Predicate<Relation> match);

    void RemoveAt(int index);

    void RemoveRange(int index, int count);

    void Reverse();

    void Reverse(int index, int count);

    /// <summary>
    /// On List&lt;T&gt;, Sort without a comparer uses the default comparer for Relation and throws
    /// InvalidOperationException if Relation provides none.
    /// </summary>
    void Sort();

    void Sort(IComparer<Relation> comparer);

    void Sort(Comparison<Relation> comparison);

    void Sort(int index, int count, IComparer<Relation> comparer);

    Relation[] ToArray();

    void TrimExcess();

    bool TrueForAll(Predicate<Relation> match);
  }
}
