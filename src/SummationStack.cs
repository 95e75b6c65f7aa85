/*
 * Blends a stack of timed items into one result. Each item fades in over Duration from StartTime,
 * and GetValue gives items nearer the top first claim on the remaining weight. Remove turns an
 * item into a fade-out by making its Duration negative, and GetValue deletes it once its weight
 * falls to about zero. Append folds each item into the result with its normalised weight, and the
 * optional EaseFunction shapes activation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SummationStack<T> : SummationStack<T, T>
{
	public SummationStack(AppendDelegate appendFn) : base(appendFn) {}
}

public class SummationStack<Itm, Res>
{
	public delegate Res AppendDelegate(Res res, Itm value, float amount);
	public delegate float EaseFunctionDelegate(float lerp);

	[Serializable]
	public struct Item
	{
		public float StartTime;
		public float Duration;
		public Itm Value;

		public float TimeSinceStart { get { return Time.time - StartTime; } }

		public float Activation
		{
			get
			{
				// A Duration of 0 is fully active at once. A positive one ramps from 0 to 1, and a
				// negative one ramps from 1 to 0 over its absolute value: at Duration -0.5 and
				// 0.25 s in, activation is 0.5.
				if ( Duration == 0f ) return 1f;
				else
				{
					if( Duration > 0f ) return Mathf.Clamp01(TimeSinceStart / Duration);
					else if( Duration < 0f ) return Mathf.Clamp01(1.0f + TimeSinceStart / Duration);
				}
				return float.NaN;
			}
		}

		public bool Active
		{
			get
			{
				if( Duration < 0f ) return TimeSinceStart < -Duration;
				else return TimeSinceStart > 0f;
			}
		}

		public bool Remove { get { return Duration < 0f; } }
	}

	public EaseFunctionDelegate EaseFunction;
	public AppendDelegate Append;
	public List<Item> Items = new List<Item>();
	public bool AutoDestroy;

	public SummationStack(AppendDelegate appendFn, EaseFunctionDelegate easeFn = null)
	{
		this.Append = appendFn;
		this.EaseFunction = easeFn;
	}

	public Itm CurrentValue
	{
		get
		{
			return this.Items.Count > 0 ? this.Items[0].Value : default(Itm);
		}
	}

	public int GetIndex(Itm value)
	{
		int i = 0;

		// Reference types are matched by identity, value types by Equals.
		if( !ReflectExt.IsValueType(typeof(Itm)) )
		{
			for( ; i < this.Items.Count; i++ )
			{
				var item = this.Items[i];
				if( object.ReferenceEquals(item.Value, value) ) break;
			}
		}
		else
		{
			for( ; i < this.Items.Count; i++ )
			{
				var item = this.Items[i];
				if( item.Value.Equals(value) ) break;
			}
		}

		return i < this.Items.Count ? i : -1;
	}

	public void Add(Itm value, float delay=0f, float duration=0.5f, int index=0)
	{
		var item = new Item()
		{
			Value = value,
			StartTime = Time.time + delay,
			Duration = duration
		};
		// The default index 0 puts a new item on top, where it takes weight first.
		this.Items.Insert(index, item);
	}

	public void Remove(Itm value, float delay=0f, float duration=-1f)
	{
		int index = GetIndex(value);
		if( index >= this.Items.Count || index == -1 )
		{
			Debug.LogError(value + " not found!");
			return;
		}
		var item = this.Items[index];

		if( duration >= 0f ) item.Duration = duration;
		float activ = item.Activation;
		// Moves StartTime so the fade-out begins at the current activation. With Duration 0.5 and
		// activation 0.6, StartTime becomes now minus 0.2, and at Duration -0.5 that gives 1 +
		// 0.2/(-0.5) = 0.6. The Epsilon keeps a zero Duration negative.
		item.StartTime = Time.time - (1f-activ) * Mathf.Abs(item.Duration) + delay;
		item.Duration = Mathf.Min(-Mathf.Abs(item.Duration), -Mathf.Epsilon);

		this.Items[index] = item;
	}

	public Res GetValue()
	{
		Res ret = default(Res);
		if( this.Items.Count == 0 ) return ret;

		float fill = 0f;
		for( int i=0; i < this.Items.Count; i++ )
		{
			var item = this.Items[i];

			// Remove finished items
			float nextFill = GetFill(item, fill);
			// With AutoDestroy and more than one item, items below a full stack are dropped. Items
			// being removed are deleted once their share is about zero. i-- keeps the next item
			// from being skipped.
			if( (this.Items.Count > 1 && fill >= 0.999f && this.AutoDestroy) || (nextFill <= 0.0001f && item.Remove) )
			{
				this.Items.RemoveAt(i--);
				continue;
			}

			fill += nextFill;
		}

		float sumFill = 0f;
		for( int i = 0; i < this.Items.Count; i++ )
		{
			var item = this.Items[i];

			// Make 1st item additive, in case fill is 0
			if(fill == 0f && i == 0)
			{
				ret = this.Append(ret, item.Value, 1f);
				break;
			}

			float itemFill = GetFill(item, sumFill);
			if( itemFill > 0f ) 
			{
				// Dividing by fill makes the weights add up to 1. A top item at 0.25 and one below
				// at 1 give weights 0.25 and 0.75.
				ret = this.Append(ret, item.Value, itemFill / fill);
				sumFill += itemFill;
			}

			if(sumFill >= 0.9999f) break;
		}
		
		return ret;
	}

	/// <summary>
	/// The eased activation, scaled by the share not yet taken by items above.
	/// </summary>
	float GetFill(Item item, float sumFill)
	{
		float fill = item.Activation;
		if( EaseFunction != null ) fill = EaseFunction(fill);
		fill *= 1f - sumFill;
		return fill;
	}
}
