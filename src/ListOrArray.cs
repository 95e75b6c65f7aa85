/*
 * Gives read-only Count and indexed access over either a List or an array, with implicit
 * conversion from both. Each call checks whether List is null to pick the backing store.
 */
using System.Collections.Generic;

public struct ListOrArray<T> {
    public readonly List<T> List;
    public readonly T[] Array;

    public ListOrArray(List<T> list) {
        this.List = list;
        this.Array = null;
    }

    public ListOrArray(T[] arr) {
        this.List = null;
        this.Array = arr;
    }

    /// <summary>
    /// If both fields are null, as in a default instance, this throws NullReferenceException.
    /// </summary>
    public int Count => List == null ? Array.Length : List.Count;

    public T this[int index] => List == null ? Array[index] : List[index];

    public static implicit operator ListOrArray<T>(List<T> list) {
        return new ListOrArray<T>(list);
    }

    public static implicit operator ListOrArray<T>(T[] arr) {
        return new ListOrArray<T>(arr);
    }
}
