/*
 * Fills {{name}} placeholders in a group of UI and TextMeshPro labels. Initialise splits each
 * label's text into static pieces and placeholder ids, gives each distinct name one id shared
 * across labels, and records which labels use each id. SetDynamic stores a value and marks those
 * labels dirty, and Push rebuilds and writes back only the dirty labels. DynamicText is a handle
 * to one id, for setting its value and styling the labels that show it. TextExt turns numbers and
 * time spans into short strings.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class DynamicTextSet
{
	/// <summary>
	/// Per label, Statics and Dynamics alternate: Statics[i] is followed by the value of
	/// Dynamics[i]. "A{{x}}B" gives Statics ["A","B"] and Dynamics [x], so Statics has as many
	/// entries as Dynamics or one more.
	/// </summary>
	private TextData[] data;
	private string[] dynamicNames;
	private DynamicState[] dynamicValues;
	/// <summary>
	/// For each placeholder id, the label indices that use it; a label that uses a name twice is
	/// listed twice.
	/// </summary>
	private int[][] dynamicReferences;

	struct DynamicState
	{
		public string Value;
		public float Time;
	}

	struct TextData
	{
		public string[] Statics;
		public int[] Dynamics;
		public bool Dirty;
	}

	public Text[] Items;
	public TMP_Text[] TMPItems;
	[NonSerialized]
	public string[] Texts;

	/// <summary>
	/// Labels are indexed with all Items first and the TMPItems after them.
	/// </summary>
	public int Count { get { return (Items == null ? 0 : Items.Length) + (TMPItems == null ? 0 : TMPItems.Length); } }

	public void Require()
	{
		// Runs Initialise only when there are no Texts or the label count has changed, so edited
		// label text is otherwise not parsed again.
		if( Texts == null || Texts.Length != Count )
			Initialise();
	}

	/// <summary>
	/// Scratch lists shared by every instance; each is emptied after use.
	/// </summary>
	static List<int> _references = new List<int>();
	static List<string> _statics = new List<string>();
	static List<int> _dynamicIs = new List<int>();
	static List<string> _dynamics = new List<string>();
	static StringBuilder _builder = new StringBuilder();
	public void Initialise()
	{
		Texts = new string[Count];
		data = new TextData[Texts.Length];
		for(int t=0; t < Count; t++)
		{
			Texts[t] = t < Items.Length ? Items[t].text : TMPItems[t - Items.Length].text;
			string text = Texts[t];
			for( int i=0; i < text.Length; )
			{
				// For "Hp {{hp}}", start is 3 and end is 7, so "Hp " is stored as a static piece
				// and "hp" as a dynamic one.
				int start = text.IndexOf("{{", i);
				if( start == -1 ) start = text.Length;

				// With no "{{" left, end equals start, so the rest of the text becomes the last
				// static piece.
				int end = start >= text.Length ? start : text.IndexOf("}}", start + 2);
				// An unclosed "{{" stops parsing of this label, and only the pieces found before
				// it are kept.
				if( end == -1 ) { Debug.LogError("Unable to find }} in " + text); break; }

				_statics.Add(text.Substring(i, start-i));
				if( end > start )
				{
					string dynamic = text.Substring(start+2, end-start-2);
					int dynId = 0;
					// The name search runs over all labels parsed so far, so the same name in two
					// labels gets one id.
					for( ; dynId < _dynamics.Count; dynId++ )
						if( _dynamics[dynId] == dynamic ) break;
					if( dynId == _dynamics.Count )
						_dynamics.Add(dynamic);
					_dynamicIs.Add(dynId);
				}

				// Skips past "}}"; after the final static piece, end is the text length, which
				// ends the loop.
				i = end + 2;
			}

			data[t] = new TextData()
			{
				Statics = _statics.ToArray(),
				Dynamics = _dynamicIs.ToArray(),
			};
			_statics.Clear();
			_dynamicIs.Clear();
		}

		dynamicNames = _dynamics.ToArray();
		dynamicValues = new DynamicState[_dynamics.Count];
		for( int i=0; i < dynamicValues.Length; i++ )
		{
			dynamicValues[i] = new DynamicState()
			{
				Value = _dynamics[i],
			};
		}

		dynamicReferences = new int[_dynamics.Count][];
		_dynamics.Clear();
		for( int d=0; d < dynamicReferences.Length; d++ )
		{
			for( int t=0; t < data.Length; t++ )
				for( int i=0; i < data[t].Dynamics.Length; i++ )
					if( data[t].Dynamics[i] == d ) _references.Add(t);

			dynamicReferences[d] = _references.ToArray();
			_references.Clear();
		}
		_references.Clear();
	}

	public string this[int index]
	{
		get { return Texts[index]; }
		set
		{
			// Writes only to the component. Texts still holds the template read at Initialise, so
			// the getter returns the template.
			if( index < Items.Length ) Items[index].text = value;
			else TMPItems[index - Items.Length].text = value;
		}
	}

	public string GetDynamicName(int id)
	{
		return dynamicNames[id];
	}

	public int GetDynamicId(string name)
	{
		for( int i = dynamicNames.Length-1; i >= 0; i-- )
			if(dynamicNames[i] == name) return i;
		return -1;
	}

	/// <summary>
	/// An unknown name gives id -1, which makes a handle whose IsValid is false.
	/// </summary>
	public DynamicText GetDynamic(string name)
	{
		return new DynamicText(this, GetDynamicId(name));
	}

	public void SetDynamic(string name, string value)
	{
		int dynId = GetDynamicId(name);
		if( dynId == -1 ) return;

		SetDynamic(dynId, value);
	}

	public void SetDynamic(string name, double value)
	{
		SetDynamic(name, value.ToString());
	}

	public bool SetDynamic(int id, string value)
	{
		// An equal value returns false and leaves both Time and the dirty flags unchanged. Time is
		// read back by TimeSinceChange.
		if( dynamicValues[id].Value == value ) return false;

		dynamicValues[id].Value = value;
		dynamicValues[id].Time = Time.time;
		for ( int t = 0; t < dynamicReferences[id].Length; t++ )
		{
			int refId = dynamicReferences[id][t];
			// TextData is a struct, so the changed copy is written back into the array.
			var obj = data[refId];
			obj.Dirty = true;
			data[refId] = obj;
		}

		return true;
	}

	/// <summary>
	/// Labels show new values only after Push; several SetDynamic calls can share one Push.
	/// </summary>
	public void Push()
	{
		for( int t = 0; t < data.Length; t++ )
		{
			if( !data[t].Dirty ) continue;
			var obj = data[t];
			obj.Dirty = false;

			for (int i = 0; i < obj.Statics.Length; i++)
			{
				_builder.Append(obj.Statics[i]);
				if (i < obj.Dynamics.Length)
					_builder.Append(dynamicValues[obj.Dynamics[i]].Value);
			}
			this[t] = _builder.ToString();
			// Empties the shared builder for the next label.
			_builder.Length = 0;

			data[t] = obj;
		}
	}

	public float GetChangeTime(int id)
	{
		return dynamicValues[id].Time;
	}

	public void GetTextItems(int id, List<MaskableGraphic> items)
	{
		if( id == -1 ) return;
		for( int i = 0; i < dynamicReferences[id].Length; i++ )
		{
			int refId = dynamicReferences[id][i];
			// The cast gives both branches a common type, MaskableGraphic.
			items.Add(refId < Items.Length ? (MaskableGraphic)Items[refId] : TMPItems[refId - Items.Length]);
		}
	}
}

public struct DynamicText
{
	public static readonly DynamicText None = new DynamicText(null, -1);

	public readonly DynamicTextSet Set;
	public readonly int DynamicId;

	public DynamicText(DynamicTextSet set, int id)
	{
		this.Set = set;
		this.DynamicId = id;
	}

	/// <summary>
	/// Needs a non-null Set, which None does not have.
	/// </summary>
	public float TimeSinceChange { get { return Time.time - Set.GetChangeTime(DynamicId); } }

	public bool IsValid { get { return DynamicId >= 0; } }
	public string Name { get { return Set.GetDynamicName(DynamicId); } }

	public bool SetValue(string value)
	{
		return IsValid && Set.SetDynamic(DynamicId, value);
	}

	/// <summary>
	/// Shared by every handle, so each call replaces the list returned by the previous call.
	/// </summary>
	static List<MaskableGraphic> items = new List<MaskableGraphic>();
	public List<MaskableGraphic> GetTextItems()
	{
		items.Clear();
		Set.GetTextItems(DynamicId, items);
		return items;
	}

	public void SetEnabledGO(bool enable)
	{
		var items = GetTextItems();
		for (int i = 0; i < items.Count; i++)
			items[i].gameObject.SetActive(enable);
	}

	public void SetColor(Color color)
	{
		var items = GetTextItems();
		for (int i = 0; i < items.Count; i++)
			items[i].color = color;
	}

	public void SetAlpha(float alpha)
	{
		var items = GetTextItems();
		for (int i = 0; i < items.Count; i++)
			items[i].color = items[i].color.SetA(alpha);
	}

	public void SetPivot(Vector2 piv)
	{
		var items = GetTextItems();
		for (int i = 0; i < items.Count; i++)
			items[i].rectTransform.pivot = piv;
	}

	public void SetScale(Vector3 scale)
	{
		var items = GetTextItems();
		for (int i = 0; i < items.Count; i++)
			items[i].rectTransform.localScale = scale;
	}

	/// <summary>
	/// Called each frame. For duration plus 0.1 s after the value last changed, it moves the pivot
	/// y around 0.5, shrinking the wobble by life squared. With amount 0.1, duration 0.4 and elap
	/// 0.2, life is 0.5 and bob is 0.1·sin(8)·0.25 ≈ 0.025. Past duration, life is 0, so the extra
	/// 0.1 s resets the pivot to exactly 0.5.
	/// </summary>
	public void BobblePivot(Vector2 pivot, float amount=0.1f, float rate=40f, float duration=0.4f)
	{
		if( !IsValid ) return;
		float elap = TimeSinceChange;
		if( elap < duration + 0.1f )
		{
			var labels = GetTextItems();
			float life = Mathf.Clamp01(1f - elap / duration);
			float bob = amount * Mathf.Sin(40f * elap) * life * life;
			for( int i=0; i < labels.Count; i++ )
			{	
				var rect = labels[i].rectTransform;
				var rectPivot = rect.pivot;
				rectPivot.y = 0.5f + bob;
				rect.pivot = rectPivot;
			}
		}
	}
}

public static class TextExt
{
	/// <summary>
	/// Divides by the magnitude, then picks decimals by size. With 12345, magnitude 1000 and "k",
	/// 12.345 is below 100 and maxDecimals is 1, so the result is "12.3k".
	/// </summary>
	static string StringifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals=1)
	{
		amnt /= magnitude;
		return (maxDecimals >= 2 && amnt < 10? amnt.ToString("0.##") :
			(maxDecimals >= 1 && amnt < 100? amnt.ToString("0.#") :
			amnt.ToString("0"))) + magnitudeSuffix;
	}

	/// <summary>
	/// Rounds exactly as StringifyMagnitude does, then scales back by the magnitude, so equal text
	/// means equal numbers.
	/// </summary>
	static double MinifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals=1)
	{
		amnt /= magnitude;
		return (maxDecimals >= 2 && amnt < 10? System.Math.Round(amnt * 100) / 100 : (maxDecimals >= 1 && amnt < 100? System.Math.Round(amnt * 10) / 10 : System.Math.Round(amnt))) * magnitude;
	}

	public static string StringifyValue(double amnt, bool fraction=false)
	{
		// Passes maxDecimals only for plain numbers, so the suffixed forms keep the default of 1.
		// Plain numbers show no decimals unless fraction is set, and 1500000 gives "1.5m".
		return amnt >= 1000000000? StringifyMagnitude(amnt, 1000000000, "b") :
			amnt >= 1000000? StringifyMagnitude(amnt, 1000000, "m") :
			amnt >= 1000? StringifyMagnitude(amnt, 1000, "k") :
			StringifyMagnitude(amnt, 1, "", fraction?1:0);
	}

	/// <summary>
	/// Uses no decimals at any magnitude, so 12345 gives "12k".
	/// </summary>
	public static string StringifyCount(float count)
	{
		return count >= 1000000000? StringifyMagnitude(count, 1000000000, "b", 0) :
			count >= 1000000? StringifyMagnitude(count, 1000000, "m", 0) :
			count >= 1000? StringifyMagnitude(count, 1000, "k", 0) :
			StringifyMagnitude(count, 1, "", 0);
	}

	public static bool ChangedValue(ref int dest, int amnt)
	{
		if(dest == amnt) return false;
		dest = amnt;
		return true;
	}
	/// <summary>
	/// Stores the value as rounded for display, so it returns true only when the shown text would
	/// change. 1234 rounds to 1.2k and is stored as 1200, and a later 1249 also gives 1200 and
	/// returns false.
	/// </summary>
	public static bool ChangedValue(ref float dest, float amnt, bool fraction=false)
	{
		float a = (float)(amnt >= 1000000000? MinifyMagnitude(amnt, 1000000000, "b") :
			amnt >= 1000000? MinifyMagnitude(amnt, 1000000, "m") :
			amnt >= 1000? MinifyMagnitude(amnt, 1000, "k") :
			MinifyMagnitude(amnt, 1, "", fraction?1:0));
		if( dest == a ) return false;
		dest = a;
		return true;
	}

	/// <summary>
	/// With the defaults, 1 day 2 h 5 m 30 s gives "1d 2h 05m ". Seconds appear when asked for, or
	/// when hours and minutes are both off and under 60 s remain.
	/// </summary>
	public static string StringifyTime(TimeSpan time, bool seconds=false, bool minutes=true, bool hours=true)
	{
		int days = Mathf.FloorToInt((float)time.TotalDays);
		bool inHours = hours || minutes;
		return (days <= 0 ? "" : (days + "d "))
			+ (time.Hours <= 0 && !hours ? "" : time.Hours + "h ")
			+ (time.Minutes <= 0 && !minutes ? "" : time.Minutes.ToString("00") + "m ")
			+ (!seconds && (inHours || time.TotalSeconds >= 60)? "" : (time.Seconds.ToString("00") + "s"));
	}
}
