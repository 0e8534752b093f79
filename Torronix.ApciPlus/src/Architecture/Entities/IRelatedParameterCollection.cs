/*
 * Declares a collection of parameters that take part in relations. It adds lookups by parameter
 * code and by value path to a large set of members whose signatures match List<IParameter>. Get,
 * Contains(String) and GetValue are the only members keyed by a string. Every other lookup goes by
 * index, item or predicate.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Architecture.Entities
{
  public interface IRelatedParameterCollection
  { 
    /// <summary>
    /// Get finds a parameter by its code, and Contains(String) tests for that code;
    /// Contains(IParameter) further down matches an item instead.
    /// </summary>
    IParameter Get(String code);

    Boolean Contains(String code);

    String ToString();

    /// <summary>
    /// GetValue takes a parameter path rather than a code and returns the primitive value at that
    /// path.
    /// </summary>
    PrimitiveValue GetValue(string paramPath);

    int Capacity { get; set; }

    int Count { get; }

    IParameter this[int index] { get; set; }

    void Add(IParameter item);

    void AddRange(IEnumerable<IParameter> collection);

    /// <summary>
    /// These signatures match List&lt;T&gt;.BinarySearch, which expects the range to be sorted
    /// under the same comparer and returns the bitwise complement of the insertion point when no
    /// item matches.
    /// </summary>
    int BinarySearch(IParameter item);

    int BinarySearch(IParameter item, IComparer<IParameter> comparer);

    int BinarySearch(int index, int count, IParameter item, IComparer<IParameter> comparer);

    void Clear();

    bool Contains(IParameter item);

    void CopyTo(IParameter[] array);

    void CopyTo(IParameter[] array, int arrayIndex);

    void CopyTo(int index, IParameter[] array, int arrayIndex, int count);

    bool Exists(Predicate<IParameter> match);

    IParameter Find(Predicate<IParameter> match);

    List<IParameter> FindAll(Predicate<IParameter> match);

    int FindIndex(int startIndex, int count, Predicate<IParameter> match);

    int FindIndex(int startIndex, Predicate<IParameter> match);

    int FindIndex(Predicate<IParameter> match);

    IParameter FindLast(Predicate<IParameter> match);

    int FindLastIndex(int startIndex, int count, Predicate<IParameter> match);

    int FindLastIndex(int startIndex, Predicate<IParameter> match);

    int FindLastIndex(Predicate<IParameter> match);

    /// <summary>
    /// The return type is List&lt;IParameter&gt;.Enumerator, which only a List&lt;IParameter&gt;
    /// can produce, so an implementation must be backed by one. Because the interface does not
    /// inherit IEnumerable, foreach works on it only through this method, by pattern.
    /// </summary>
    List<IParameter>.Enumerator GetEnumerator();

    List<IParameter> GetRange(int index, int count);

    int IndexOf(IParameter item);

    int IndexOf(IParameter item, int index);

    int IndexOf(IParameter item, int index, int count);

    void Insert(int index, IParameter item);

    void InsertRange(int index, IEnumerable<IParameter> collection);

    int LastIndexOf(IParameter item);

    int LastIndexOf(IParameter item, int index);

    int LastIndexOf(IParameter item, int index, int count);

    bool Remove(IParameter item);

    int RemoveAll(Predicate<IParameter> match);

    void RemoveAt(int index);

    void RemoveRange(int index, int count);

    void Reverse();

    void Reverse(int index, int count);

    void Sort();

    void Sort(IComparer<IParameter> comparer);

    void Sort(Comparison<IParameter> comparison);

    void Sort(int index, int count, IComparer<IParameter> comparer);

    IParameter[] ToArray();

    void TrimExcess();

    bool TrueForAll(Predicate<IParameter> match);
  }
}
