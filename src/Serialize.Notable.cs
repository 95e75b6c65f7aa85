using System;
using System.Collections.Generic;
using UnityEngine;

public struct SerializerNotable<T> : IDisposable where T : class, ISerializedItemNotable
{
	/// <summary>
	/// Shared per T; Dispose clears it, so only one instance per T may be open at once.
	/// </summary>
	private static List<T> _items = new List<T>();

	private byte itemCount;
	private T[] items;
	private readonly Serializer serializer;

	public SerializerNotable(Serializer serializer, T[] items)
	{
		this.itemCount = 0;
		this.items = items;
		this.serializer = serializer;
		var list = _items;

		if (items != null && serializer.IsWriting)
		{
			for (int i = 0; i < items.Length; i++)
				if (items[i].IsNotable)
					list.Add(items[i]);
			// Stored as one byte, so the count ranges 0 to 255.
			itemCount = (byte)list.Count;
		}

		serializer.Serialize(ref this.itemCount);
	}

	public int Count => this.itemCount;

	/// <summary>
	/// When writing, index counts notable items only, not positions in the items array.
	/// </summary>
	public T Get(int index)
	{
		if (serializer.IsWriting)
		{
			// We have the actual item that we want to serialize, finding the index isn't the problem.
			var item = _items[index];

			char slot = (char)0;
			if (item is ISerializedItemChar)
			{
				var itemChar = (ISerializedItemChar)item;
				slot = itemChar.FileId;
			}
			else
			{
				// items array is not guarenteed to be type of charecters so we have to 
				// get index of it into items.
				var arrayIndex = items.Length - 1;
				for (; arrayIndex >= 0; arrayIndex--)
					if (items[arrayIndex] == item)
						break;
				// Slot is the array position as a letter, e.g. index 2 gives 'C'.
				slot = (char)('A' + arrayIndex);
			}
			serializer.SerializeInline(slot);
			return item;
		}
		else
		{
			char slot = serializer.SerializeInline('~');
			if (this.items == null)
				return null;
			for (int i = 0; i < this.items.Length; i++)
			{
				var item = this.items[i];

				char c = item is ISerializedItemChar ? ((ISerializedItemChar)item).FileId : (char)('A' + i);

				if (c == slot)
					return this.items[i];
			}
			return null;
		}
	}

	public void Dispose()
	{
		_items.Clear();
	}
}
