using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a list of UI items in step with its source data, in order, reusing items already matched
/// to the same source object.
/// </summary>
public static class UIListItems {

    /// <summary>
    /// Recreate UI.
    /// </summary>
    /// <typeparam name="T">The type of the UI item.</typeparam>
    /// <typeparam name="S">The type of the source item.</typeparam>
    /// <param name="items">The list of UI items.</param>
    /// <param name="source">The list of source items.</param>
    /// <param name="prefab">The prefab of the UI items.</param>
    /// <param name="selector">Selector, basically the where function for source items.</param>
    public static void RefreshList<T, S>(List<T> items, List<S> source, T prefab, Func<S, bool> selector = null) where T : MonoBehaviour, IUIItem<T, S> where S : class {
        RefreshList(items, new ListOrArray<S>(source), new PrefabData<T, S>(prefab), selector);
    }

    /// <summary>
    /// Recreate UI.
    /// </summary>
    /// <typeparam name="T">The type of the UI item.</typeparam>
    /// <typeparam name="S">The type of the source item.</typeparam>
    /// <param name="items">The list of UI items.</param>
    /// <param name="source">The array of source items.</param>
    /// <param name="prefab">The prefab of the UI items.</param>
    /// <param name="selector">Selector, basically the where function for source items.</param>
    public static void RefreshList<T, S>(List<T> items, S[] source, T prefab, Func<S, bool> selector = null) where T : MonoBehaviour, IUIItem<T, S> where S : class {
        RefreshList(items, new ListOrArray<S>(source), new PrefabData<T, S>(prefab), selector);
    }

    /// <summary>
    /// Recreate UI.
    /// </summary>
    /// <typeparam name="T">The type of the UI item.</typeparam>
    /// <typeparam name="S">The type of the source item.</typeparam>
    /// <param name="items">The list of UI items.</param>
    /// <param name="source">The list or array of source items.</param>
    /// <param name="prefabs">The UI items prefabs data.</param>
    /// <param name="selector">Selector, basically the where function for source items.</param>
    public static void RefreshList<T, S>(List<T> items, ListOrArray<S> source, PrefabData<T, S> prefabs, Func<S, bool> selector = null) where T : MonoBehaviour, IUIItem<T, S> where S : class {
        T prefab = prefabs.Prefab;
        if (prefab != null)
            prefab.gameObject.SetActive(false);

        int itemc = 0;

        for (int i = 0; i < source.Count; i++) {
            S entry = source[i];

            // Entries the selector rejects get no UI item.
            if (selector != null && !selector(entry))
                continue;

            // Remove items <until> in case of diff.
            while (itemc < items.Count && items[itemc].Item != entry) {
                T itemOld = items[itemc];
                UnityEngine.Object.Destroy(itemOld.gameObject);
                items.RemoveAt(itemc);
            }

            // Continue matching items.
            if (itemc < items.Count && items[itemc].Item == entry) {
                itemc++;
                continue;
            }

            // Create a new item.
            if (prefabs.PrefabGet != null)
                prefab = prefabs.PrefabGet(entry);
            T item = prefab.Create();

            if (entry is MonoBehaviour) {
                // Replace the Prefab naming part with the actual item (NZC014).
                int nameix = item.name.IndexOf("Prefab");
                if (nameix >= 0) {
                    // Only the first "Prefab" in the clone's name is replaced with the source
                    // object's name.
                    item.name = item.name.Remove(nameix, "Prefab".Length)
                        .Insert(nameix, ((MonoBehaviour) (object) entry).name);
                }
            }

            if (prefabs.ParentOverride != null) {
                item.transform.SetParent(prefabs.ParentOverride, false);
                if (items.Count == 0)
                    item.transform.SetSiblingIndex(prefabs.SiblingIndexStart);
            }

            if (items.Count > 0)
                item.transform.SetSiblingIndex(items[items.Count - 1].transform.GetSiblingIndex() + 1);

            items.Add(item);

            item.Initialise(entry);

            itemc++;
        }

        // Delete any outstanding items.
        while (itemc < items.Count) {
            T itemLast = items[itemc];
            UnityEngine.Object.Destroy(itemLast.gameObject);
            items.RemoveAt(itemc);
        }
    }

    /// <summary>
    /// Destroy all UI items in a list.
    /// </summary>
    /// <typeparam name="T">The type of the UI item.</typeparam>
    /// <param name="items">The list of UI items.</param>
    public static void ClearList<T>(List<T> items) where T : MonoBehaviour {
        for (int i = 0; i < items.Count; i++) {
            T ui = items[i];
            // Destroy is deferred to the end of the frame, so the objects may still be found until
            // then.
            UnityEngine.Object.Destroy(ui.gameObject);
        }
        items.Clear();
    }

    /// <summary>
    /// Helper struct for getting prefabs based on source items.
    /// </summary>
    public struct PrefabData<T, S> where T : MonoBehaviour, IUIItem<T, S> where S : class {

        /// <summary>
        /// The UI item prefab.
        /// </summary>
        public T Prefab;

        /// <summary>
        /// A way around <see cref="Prefab"/> to generate prefabs based on source item data.
        /// </summary>
        public Func<S, T> PrefabGet;

        /// <summary>
        /// If set, create the UI items as siblings of ParentOverride instead of whatever the prefab's parent is.
        /// </summary>
        public Transform ParentOverride;

        /// <summary>
        /// If <see cref="ParentOverride"/> is set, this optional fields tells it where to start the list.
        /// </summary>
        public int SiblingIndexStart;

        public PrefabData(T prefab) {
            Prefab = prefab;
            PrefabGet = null;
            ParentOverride = null;
            SiblingIndexStart = 0;
        }

    }

}
