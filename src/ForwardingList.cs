/*
 * Keeps this list filled with Convert applied to each element of a source collection. SetSource
 * detaches from the old source, empties this list and copies the new one. When the source is an
 * IObservableList it also listens to its splice events: converted items are removed in OnSplicing
 * while the source still holds the outgoing elements, and added in OnSpliced once the new ones are
 * readable. Without FilterNulls items match the source by index. With it, null conversions are
 * dropped and a dictionary from source item to converted item drives removal by value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// A fairly naive forwarding list that re-assembles a target list from an observable
/// source. Does not preserve order.
public class ForwardingList<T, S>: ObservableList<T>, IDisposable
{
    /// <summary>
    /// Filled only when FilterNulls is set and only for non-null source items, so GetMapping and
    /// GetMappingOrNull find nothing otherwise.
    /// </summary>
    private     Dictionary<S, T> mappings = new Dictionary<S,T>();

    public      IEnumerable         Source;
    public readonly Func<S, T>      Convert;
    public readonly bool            FilterNulls;

    public ForwardingList(Func<S, T> convert, ObservableList<S> source = null, 
                          bool filterNulls = false)
    {
        Convert = convert;
        FilterNulls = filterNulls;
        SetSource(source);
    }


    public void SetSource(IEnumerable source)
    {
        if (Source == source) return;
        if (Source != null)
        {
            IObservableList sourceO = (Source as IObservableList);
            if (sourceO != null)
            {
                sourceO.OnSplicing -= Source_OnSplicing;
                sourceO.OnSpliced -= Source_OnSpliced;
            }
            Splice(0, Count, null, false);
            mappings.Clear();
        }
        Source = source;
        if (Source != null)
        {
            IObservableList sourceO = (Source as IObservableList);
            if (sourceO != null)
            {
                sourceO.OnSplicing += Source_OnSplicing;
                sourceO.OnSpliced += Source_OnSpliced;
            }

            List<T> newContents = new List<T>();
            foreach (var item in Source)
            {
                T mapping = Convert((S)item);
                if (!FilterNulls || mapping != null)
                {
                    newContents.Add(mapping);
                    if (FilterNulls && item != null) mappings[(S)item] = mapping;
                }
            }
            Splice(0, 0, newContents, false);
        }
    }


    private void Source_OnSplicing(IObservableList container, int start, int deleted, int added)
    {
        // Runs backward so each index-based removal leaves lower indices valid; deleting 3 from
        // start 2 removes indices 4, 3, then 2.
        for (int i = deleted - 1; i >= 0; i--)
        {
            RemoveItem((S)container.At(start + i), start + i);
        }
    }

    private void Source_OnSpliced(IObservableList container, int start, int deleted, int added)
    {
        for (int i = 0; i < added; ++i)
        {
            AddItem((S)container.At(start + i), start + i);
        }
    }


    private void AddItem(S item, int index = -1)
    {
        T itemO = Convert(item);
        if (FilterNulls)
        {
            if (itemO != null)
            {
                // Dictionary.Add throws if the same source item is already mapped, unlike the
                // overwrite done in SetSource.
                if (item != null) mappings.Add(item, itemO);
                Add(itemO);
            }
        }
        else
        {
            // With no index given, the item is appended.
            if (index == -1) index = Count; 
            Insert(index, itemO);
        }
    }

    private void RemoveItem(S item, int index)
    {
        if (FilterNulls)
        {
            T mapping;
            if (item != null && mappings.TryGetValue(item, out mapping))
            {
                mappings.Remove(item);
                Remove(mapping);
            }
        }
        else
        {
            RemoveAt(index);
        }
    }

    public T GetMappingOrNull(S item)
    {
        T mapping;
        mappings.TryGetValue(item, out mapping);
        return mapping;
    }

    public T GetMapping(S item)
    {
        return mappings[item];
    }

    public void Dispose()
    {
        SetSource(null);
        mappings.Clear();
        Clear();
    }
}
