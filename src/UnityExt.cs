/*
 * Extension helpers for cloning components under a parent, setting layers recursively, searching
 * up the hierarchy, and pooling prefab instances. InstantiatePooled takes instances from the
 * prefab's Pool, and Return puts them back or destroys them.
 */
using System.Collections.Generic;
using UnityEngine;


public static class UnityExt
{
	// Unity-related extensions.

	public static T Instantiate<T>(this T component) where T : Component
	{
		return Object.Instantiate(component);
	}

	public static T Instantiate<T>(this T component, Transform parent, bool enable = true, bool inheritLayer = true) where T : Component
	{
		// Deactivating the source makes the clone start inactive, so its Awake and OnEnable wait
		// until the enable step below.
		bool wasActive = component.gameObject.activeSelf;
		if (wasActive)
		{
			component.gameObject.SetActive(false);
		}

		T instance = Object.Instantiate(component, parent, false);

		if (wasActive)
		{
			component.gameObject.SetActive(true);
		}

		if (parent != null)
		{
			// The copy takes the source's sibling index, so it lands just before the source.
			if (parent == component.transform.parent)
			{
				// Automatically set sibling index for the instantiated object.
				instance.transform.SetSiblingIndex(component.transform.GetSiblingIndex());
			}

			if (inheritLayer)
			{
				SetLayer(instance.gameObject, parent.gameObject.layer, true);
			}
		}

		if (enable)
		{
			instance.gameObject.SetActive(true);
		}

		return instance;
	}

	public static void SetLayer(this GameObject gameObject, int layer, bool forceChildren = false)
	{
		// This early exit also skips the children unless forceChildren is set.
		if (!forceChildren && gameObject.layer == layer)
		{
			return;
		}

		gameObject.layer = layer;

		Transform transform = gameObject.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			SetLayer(transform.GetChild(i).gameObject, layer, forceChildren);
		}
	}

	public static T GetParent<T>(this Component cmp) where T : Component
	{
		// The search starts at the component's own transform, so a match on itself wins.
		for (var t = cmp.transform; t != null; t = t.transform.parent)
		{
			var c = t.GetComponent<T>();
			if (c != null)
			{
				return c;
			}
		}
		return null;
	}

	public static T InstantiatePooled<T>(this T prefab, Transform parent, bool enable) where T : MonoBehaviour, IPrefabPooled<T>
	{
		T inst;
		if (prefab.Pool != null && prefab.Pool.Count > 0)
		{
			// Reuses the most recently returned instance, which keeps the PrefabParent it was
			// given when first created.
			inst = prefab.Pool[prefab.Pool.Count - 1];
			prefab.Pool.RemoveAt(prefab.Pool.Count - 1);

			inst.transform.SetParent(parent, false);

			inst.transform.localPosition = prefab.transform.localPosition;
			inst.transform.localRotation = prefab.transform.localRotation;
			inst.transform.localScale = prefab.transform.localScale;

			inst.gameObject.SetActive(enable);
			return inst;
		}

		inst = Instantiate(prefab, parent, enable);
		inst.PrefabParent = prefab;
		return inst;
	}

	public static void Return<T>(this T instance) where T : MonoBehaviour, IPrefabPooled<T>
	{
		if (instance.PrefabParent != null)
		{
			if (instance.PrefabParent.Pool == null)
			{
				instance.PrefabParent.Pool = new List<T>();
			}

			instance.PrefabParent.Pool.Add(instance);
			// The instance is parked inactive under the prefab's transform. Instances without a
			// PrefabParent are destroyed instead.
			instance.transform.SetParent(instance.PrefabParent.transform);
			instance.gameObject.SetActive(false);
		}
		else
		{
			Object.Destroy(instance.gameObject);
		}
	}
}
