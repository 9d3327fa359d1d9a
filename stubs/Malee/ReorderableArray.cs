// Stand-in for the Malee "Reorderable List" package's Malee.ReorderableArray<T> (outside code, not
// rebuilt): an inspector-friendly list. Serialized as its one list field `array`; usable as IList<T>
// and as a non-generic ICollection.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Malee
{
    [Serializable]
    public class ReorderableArray<T> : IList<T>, ICollection
    {
        [SerializeField]
        private List<T> array = new List<T>();

        public int Length { get { return array.Count; } }
        public int Count { get { return array.Count; } }
        public bool IsReadOnly { get { return false; } }
        public T this[int a_index] { get { return array[a_index]; } set { array[a_index] = value; } }

        public void Add(T a_item) { array.Add(a_item); }
        public void Insert(int a_index, T a_item) { array.Insert(a_index, a_item); }
        public bool Remove(T a_item) { return array.Remove(a_item); }
        public void RemoveAt(int a_index) { array.RemoveAt(a_index); }
        public void Clear() { array.Clear(); }
        public bool Contains(T a_item) { return array.Contains(a_item); }
        public int IndexOf(T a_item) { return array.IndexOf(a_item); }
        public void CopyTo(T[] a_target, int a_index) { array.CopyTo(a_target, a_index); }
        public IEnumerator<T> GetEnumerator() { return array.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return array.GetEnumerator(); }

        void ICollection.CopyTo(Array a_target, int a_index) { ((ICollection)array).CopyTo(a_target, a_index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return ((ICollection)array).SyncRoot; } }
    }
}
