/*
 * Keeps save data as one Base64 string in PlayerPrefs. Save writes at once, but Load and Save
 * results reach their callers only from UpdateQueries, after a random delay of up to two seconds.
 * The delayed results wait in a static queue shared by all instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CloudQuery_PP : CloudQuery
{
	public const string EditorCloudKey = "SAV_Cloud";

	private struct QueryRes
	{
		public Action Callback;
		public float Time;
	}

	private static List<QueryRes> queries = new List<QueryRes>();

	public static void UpdateQueries()
	{
		for (int i = 0; i < queries.Count; i++)
		{
			if (Time.time > queries[i].Time)
			{
				queries[i].Callback();
				// Stepping i back after removal stops the entry that shifts into slot i from being
				// skipped.
				queries.RemoveAt(i--);
			}
		}
	}

	public override void Load(Action<byte[]> callback)
	{
		var cstr = PlayerPrefs.GetString(EditorCloudKey, string.Empty);
		queries.Add(new QueryRes
		{
			Callback = () => callback(!string.IsNullOrEmpty(cstr) ? Convert.FromBase64String(cstr) : Persistence.EmptyBytes),
			Time = Time.time + UnityEngine.Random.Range(0f, 2f),
		});
	}

	public override void Save(byte[] data, GameMeta meta, Action<bool> callback)
	{
		PlayerPrefs.SetString(EditorCloudKey, Convert.ToBase64String(data));
		PlayerPrefs.Save();
		queries.Add(new QueryRes
		{
			Callback = () => callback(true),
			Time = Time.time + UnityEngine.Random.Range(0f, 2f),
		});
	}

	public override void Clear()
	{
		PlayerPrefs.DeleteKey(EditorCloudKey);
		PlayerPrefs.Save();
	}
}
