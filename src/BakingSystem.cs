/*
 * Serializable data for baked fragments: a shared array of named position, scale and rotation
 * items, plus an array of parent transforms.
 */
using System;
using UnityEngine;

[Serializable]
public class BakedFragmentDataShared
{
	[Serializable]
	public struct Item
	{
		public string Name;
		public Vector3 Position, Scale;
		public Quaternion Rotation;
	}
	
	public Item[] Items;
}

[Serializable]
public class BakedFragmentData
{
	public Transform[] Parents;
}
