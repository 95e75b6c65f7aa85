/*
 * Abstract cloud-save backend: Begin succeeds immediately by default, and subclasses supply Load,
 * Save and Clear.
 */
using System;
using UnityEngine;

public abstract class CloudQuery
{
	public virtual void Begin(Action<bool> callback)
	{
		callback(true);
	}

	public abstract void Load(Action<byte[]> callback);

	public abstract void Save(byte[] data, GameMeta meta, Action<bool> callback);

	public abstract void Clear();
}
