/*
 * Holds one shared T per type argument, created on first use.
 */
using UnityEngine;

public class StaticInstance<T> where T : class, new()
{
    public static T Item = new T();
}
