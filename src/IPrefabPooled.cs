using System.Collections.Generic;


/// <summary>
/// A clone made by UnityExt.InstantiatePooled records its prefab in PrefabParent; the prefab's Pool
/// holds returned clones and is created by UnityExt.Return on first use.
/// </summary>
public interface IPrefabPooled<T>
{
	T PrefabParent { get; set; }
	List<T> Pool { get; set; }
}
