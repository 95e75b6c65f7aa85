/*
 * Holds the amount of one resource plus timed display modifiers that let the shown amount trail
 * the real one. Deliver adds to Amount at once and can register a modifier. GetDisplayAmount
 * subtracts each modifier's remaining share and drops finished ones, so the displayed value rises
 * to Amount over the modifier's duration.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceItem : MonoBehaviour
{
	public ResourceZoomer Zoomer;
	public Sprite Icon;
	public Sprite IconNA;
	public Sprite IconD;
	public float Amount;
	public AudioSourceRandomizer Sound_MakePurchase;
	public Color Colour = Color.white;
	public Color ColourNA = Color.gray;

	private List<Modifier> modifiers = new List<Modifier>();

	public string Name { get { return name; } }

	public static implicit operator float(ResourceItem item)
	{
		return item.Amount;
	}

	public Modifier CreateDisplayModifier(float amount, float duration, float delay = 0)
	{
		var modifier = new Modifier() { StartTime = Time.time + delay, Duration = duration, Amount = amount };
		modifiers.Add(modifier);
		return modifier;
	}

	public double GetDisplayAmount(bool floor = true)
	{
		double amount = Amount;
		for (int i = 0; i < modifiers.Count; i++)
		{
			var modifier = modifiers[i];
			// Example: a modifier of 100 at progress 0.25 still hides 75 of the amount.
			float progress = Mathf2.Unlerp(0, modifier.Duration, Time.time - modifier.StartTime);
			// Stepping i back keeps the next modifier from being skipped after removal.
			if (progress >= 1)
				modifiers.RemoveAt(i--);
			else
				amount -= modifier.Amount * (1 - progress);
		}
		return floor ? Mathf.Floor((float)amount) : amount;
	}

	public bool CanAfford(float amount)
	{
		return Amount >= amount;
	}

	public bool TakeWhole(float amount)
	{
		if (Amount < amount)
			return false;
		Amount -= amount;
		return true;
	}

	public double Take(float amount)
	{
		// Unlike TakeWhole, Take is partial: it clamps to what is held and returns what it
		// actually removed.
		if (Amount < amount)
			amount = Amount;
		Amount -= amount;
		return amount;
	}

	public Modifier Deliver(float amount, float duration = -1, float delay = -1)
	{
		Amount += amount;
		// The default duration and delay of -1 sum to -2, so plain deliveries make no modifier;
		// negative amounts never do.
		if (amount >= 0 && duration + delay >= 0)
			return CreateDisplayModifier(amount, duration, delay);
		return null;
	}

	[System.Serializable]
	public class Modifier
	{
		public float StartTime;
		public float Duration;
		public float Amount;
	}
}
