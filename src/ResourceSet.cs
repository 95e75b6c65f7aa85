/*
 * Pairs a Currency with an amount, used as a cost or income value. Names of real currencies come
 * from the scene's game resource list, indexed by currency value minus one, while values at or
 * below None get fixed names. The arithmetic operators keep the left operand's currency and ignore
 * the right one's.
 */
using UnityEngine;

[System.Serializable]
public struct ResourceSet
{
	public Currency ResourceId;
	public float Amount;

	public static readonly ResourceSet Zero = new ResourceSet(Currency.None, 0);

	public ResourceSet(Currency currency, float amount)
	{
		ResourceId = currency;
		Amount = amount;
	}

	public string ResourceName { get { return GetResourceName(ResourceId); } }
	public bool IsNone { get { return ResourceId == Currency.None; } }
	public bool IsFree { get { return ResourceId == Currency.Free; } }

	public override string ToString()
	{
		string result = string.Empty;
		// Zero or negative amounts give an empty string.
		if (Amount > 0)
		{
			string resourceName = ResourceName;
			// Two resource names are swapped for fixed display labels.
			if (resourceName.Equals("Gems"))
				resourceName = "宝石";
			else if (resourceName.Equals("Scraps"))
				resourceName = "碎片";
			result = result + UIGame.StringifyValue(Amount, false) + " " + resourceName;
		}
		return result;
	}

	public bool GetCost(ref string costType, ref double costAmnt)
	{
		// The ref arguments are only written when Amount is positive, so callers keep their old
		// values otherwise.
		if (Amount > 0)
		{
			costType = ResourceName;
			costAmnt = Amount;
			return true;
		}
		return false;
	}

	public static string GetResourceName(Currency resourceId)
	{
		if (resourceId <= Currency.None)
		{
			// Values at or below None are not entries in the resource list.
			if (resourceId == Currency.IAP)
				return "2/2";
			if (resourceId == Currency.Unknown)
				return "<Unknown>";
			return resourceId.ToString();
		}

		var scene = Singleton<Scene>.Instance;
		ResourceItem[] resources = scene != null && scene.Game != null ? scene.Game.Resources : null;
		if (resources == null)
			return "<Unknown>";
		// Currency value 1 maps to index 0; with 3 resources, value 4 is out of range.
		if ((int)resourceId - 1 >= resources.Length)
			return "<out of range>";
		return resources[(int)resourceId - 1].Name;
	}

	public ResourceSet Floor()
	{
		return new ResourceSet(ResourceId, Mathf.Floor(Amount));
	}

	public static ResourceSet operator *(ResourceSet set, float amnt)
	{
		return new ResourceSet(set.ResourceId, set.Amount * amnt);
	}

	public static ResourceSet operator +(ResourceSet set, ResourceSet other)
	{
		// The result takes this set's currency even if other has a different one.
		return new ResourceSet(set.ResourceId, set.Amount + other.Amount);
	}

	public static ResourceSet operator +(ResourceSet set, float amount)
	{
		return new ResourceSet(set.ResourceId, set.Amount + amount);
	}
}
