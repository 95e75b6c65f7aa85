/*
 * Wraps a List<T>, which Unity serializes through the private field, and announces every change.
 * Each mutation runs the same sequence: per-item events such as OnAdding or OnRemoving, then
 * OnSplicing while the old contents are still in place, then the change, then OnSpliced with the
 * new contents readable, then PropertyChanged for Count if the length changed. Only the Count
 * getter records a dependency. A DependencySet built from reading Count is therefore notified by
 * inserts and removals, but not by replacing an element through the indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 67

[Serializable]
public class ObservableList<T>: IList<T>, IObservableList, INotifyPropertyChanged
{
    [SerializeField]
    private             List<T> list = new List<T>();
    


    public  event Action<ObservableList<T>, T> OnAdding;
    public  event Action<ObservableList<T>, T> OnRemoving;
    public  event Action<ObservableList<T>, T> OnRemovingOrClearing;
    public  event Action<ObservableList<T>>    OnClearing;

    public  event SpliceCallback                OnSplicing;
    public  event SpliceCallback                OnSpliced;

    public ObservableList()
    {
    }


    public int Count { get { DependencyWatch.NotifyDependency(this, "Count"); return list.Count; } }
    public bool IsReadOnly { get { return false; } }


    public int IndexOf(T item)
    {
        return this.list.IndexOf(item);
    }

    public void Add(T item)
    {
        Insert(list.Count, item, false);
    }

    public void Insert(int index, T item)
    {
        Insert(index, item, true);
    }

    /// <summary>
    /// requireOrder guards against OnAdding or OnSplicing handlers altering the list before the
    /// insert at the precomputed index; a length change is only logged, not prevented. Add opts out
    /// of this check.
    /// </summary>
    private void Insert(int index, T item, bool requireOrder)
    {
        int oldLength = list.Count;
        if (OnAdding != null)
        {
            OnAdding(this, item);
        }
        NotifySplicing(index, 0, 1);
        if (requireOrder && oldLength != list.Count)
        {
            Debug.LogError("Index changed prior to insertion of "+item);
        }
        list.Insert(index, item);
        NotifySpliced(index, 0, 1);
    }

    /// <summary>
    /// Replaces length items at index with items; null items means deletion only. For [a, b, c, d],
    /// Splice(2, 1, [x, y], ...) gives [a, b, x, y, d], reports (2, 1, 2) and raises Count.
    /// OnAdding fires per new item, but deleted items get no OnRemoving.
    /// </summary>
    public void Splice(int index, int length, IList<T> items, bool requireOrder)
    {
        int oldLength = list.Count;

        int itemCount = items == null ? 0 : items.Count;
        for (int i = 0; i < itemCount; ++i)
        {
            if (OnAdding != null)
            {
                OnAdding(this, items[i]);
            }
        }
        NotifySplicing(index, length, itemCount);
        if (requireOrder && oldLength != list.Count)
        {
            Debug.LogError("Index changed prior to insertion");
        }
        if (length > 0) list.RemoveRange(index, length);
        if (itemCount > 0) list.InsertRange(index, items);
        NotifySpliced(index, length, itemCount);
    }


    public bool Remove(T item)
    {
        int index = this.list.IndexOf(item);
        if (index >= 0)
        {
            RemoveAt(index);
            return true;
        }
        return false;
    }

    public void RemoveAt(int index)
    {
        T item = this.list[index];
        if (OnRemoving != null) OnRemoving(this, item);
        if (OnRemovingOrClearing != null) OnRemovingOrClearing(this, item);
        NotifySplicing(index, 1, 0);
        this.list.RemoveAt(index);
        NotifySpliced(index, 1, 0);
    }

    public void Clear()
    {
        if (OnClearing != null) OnClearing(this);
        // Clearing raises OnClearing once and OnRemovingOrClearing per item, never OnRemoving.
        if (OnRemovingOrClearing != null) for (int i = 0; i < list.Count; ++i) OnRemovingOrClearing(this, list[i]);

        int length = list.Count;
        NotifySplicing(0, length, 0);
        this.list.Clear();
        NotifySpliced(0, length, 0);
    }


    public T this[int index]
    {
        get { return this.list[index]; }
        set 
        {
            if (OnRemoving != null) OnRemoving(this, list[index]);
            if (OnRemovingOrClearing != null) OnRemovingOrClearing(this, list[index]);
            if (OnAdding != null) OnAdding(this, value);

            // A one-for-one replacement leaves Count unchanged, so no PropertyChanged follows.
            NotifySplicing(index, 1, 1);
            this.list[index] = value;
            NotifySpliced(index, 1, 1);
        }
    }

    /// <summary>
    /// Untyped element access for IObservableList listeners such as splice handlers.
    /// </summary>
    public object At(int index)
    {
        return this[index];
    }


    public bool Contains(T item)
    {
        return this.list.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        this.list.CopyTo(array, arrayIndex);
    }


    public IEnumerator<T> GetEnumerator()
    {
        return this.list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.list.GetEnumerator();
    }


    public override string ToString() {
        if (list.Count == 0) return "[]";
        // Aggregate without a seed throws on an empty sequence, hence the early return; two
        // elements 1 and null print as [1, null].
        return "[" + (list.Select(i => i == null ? "null" : i.ToString()).Aggregate((i1, i2) => i1+", "+i2)) + "]";
    }


    private void NotifySplicing(int start, int deleted, int added)
    {
        if (OnSplicing != null) OnSplicing(this, start, deleted, added);
    }


    private void NotifySpliced(int start, int deleted, int added)
    {
        if (OnSpliced != null) OnSpliced(this, start, deleted, added);
        // deleted != added is exactly when the length changed.
        if (deleted != added) NotifyPropertyChanged("Count");
    }
    

// IObservableList / PropertyChanged

    public T[] ToArray() { return list.ToArray(); }
    
    public event PropertyChangedEventHandler PropertyChanged;

    public void NotifyPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}

#pragma warning restore 67
