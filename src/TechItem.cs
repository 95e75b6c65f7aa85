/*
 * Describes one purchasable tech item whose per-level data (name, description, upgrade, cost,
 * requirements, store product, timed bonus) is built lazily from the Default template plus
 * LevelOverrides and cached in Levels the first time GetLevelData runs with MaxLevels nonzero.
 * Name and description text is expanded by SetValue, which evaluates {{...}} expressions over the
 * level index through the recursive SetValueOP parser. PurchaseCount is the central state:
 * NotifyPurchased increments it and can mirror it to PlayerPrefs, Apply folds the upgrades of
 * purchased levels into a state, and Serialize writes or restores it. PushProductData attaches
 * store products after the level cache exists.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;

public class TechItem : MonoBehaviour, ISerializedItemChar, ISerializedItemNotable
{
	/// <summary>
	/// Store product settings for a level; IsValid only checks ProductId, while the price, title
	/// and description strings stay empty until PushProductData assigns Product.
	/// </summary>
	[Serializable]
	public struct IAPData
	{
		public string ProductId;
		public string ProductIdApple;
		public string ProductIdGoogle;
		public string ProductIdMicrosoft;
		public bool IsConsumable;

		[NonSerialized]
		public Product Product;		// The product to map to in the Unity Purchasing API

		public bool IsValid {
			get {
				return !string.IsNullOrEmpty(ProductId);
			}
		}
	
		public bool IsPurchasable {
			get {
				return Product != null;
			}
		}

		public string CostStr {
			get {
				return (Product != null) ? Product.metadata.localizedPriceString : string.Empty;
			}
		}

		public string TitleStr {
			get {
				return (Product != null) ? Product.metadata.localizedTitle : string.Empty;
			}
		}

		public string DescriptionStr {
			get {
				return (Product != null) ? Product.metadata.localizedDescription : string.Empty;
			}
		}
	}


	[Serializable]
	public struct LevelData
	{
		[Serializable]
		public struct BonusSchedule
		{
			public struct State {
				public float Factor;
				public int HoursLeft;
				public State(float factor, int hours) { Factor = factor; HoursLeft = hours; }
				/// <summary>
				/// None has factor 1 and HoursLeft -1, so callers can multiply by Factor
				/// unconditionally and a missing bonus changes nothing.
				/// </summary>
				public bool IsActive => HoursLeft >= 0;
				public static readonly State None = new State(1, -1);
			}
			public float BonusFactor;	
			public int BonusActiveDays;
			public int BonusIntervalDays;	
			public string SaleTxtOverride;	// Override the sale text {{Value}}% Sale!

			public State GetBonusData() {
				return GetBonusData(DateTime.UtcNow);
			}
			/// <summary>
			/// Hours since the DateTime epoch are split into cycles of BonusIntervalDays*24 hours,
			/// and the bonus is live for the first BonusActiveDays*24 hours of each, both ends
			/// inclusive. Example with interval 7 and active 2: a cycle is 168 hours; at hour 850
			/// the cycle starts at 840 and ends its bonus at 888, so HoursLeft is 38, while at hour
			/// 1000 (bonus ended at 888) None is returned.
			/// </summary>
			public State GetBonusData(DateTime time) {
				if (BonusFactor > 1) {
					// Everything is quantized to hours
					long etime = time.Ticks / 36000000000;
					int 
					hcycle = (int)(etime / (BonusIntervalDays*24)), 
					hstart = hcycle * BonusIntervalDays*24, 
					hend = hstart + BonusActiveDays*24;
					if (etime >= hstart && etime <= hend)
						return new State(BonusFactor, (int)(hend - etime));
				}
				return State.None;
			}
		}

		public string Name;
		public string Description;
		public Upgrade Upgrade;
		public Sprite Icon;

		public float CostFactor;
		public ResourceSet Cost;

		public RequirementData Requirements;
		public IAPData IAP;
		public BonusSchedule Bonus;

		/// <summary>
		/// Store-backed levels show the localized store price, which is empty until a product is
		/// pushed; other levels show the resource cost text.
		/// </summary>
		public string CostStr {
			get {
				return (IAP.IsValid) ? IAP.CostStr : Cost.ToString();
			}
		}
	}

	/// <summary>
	/// A non-negative LevelId targets exactly that level index; a negative value -n targets every
	/// index n and above. When several match, the last one in the array wins.
	/// </summary>
	[Serializable]
	public struct LevelOverride
	{
		public int LevelId;
		public LevelData Data;
	}

	[Serializable]
	public struct RequirementData
	{
		public int CoordinatorId;
		public int PrestiegeId;
		public int TowerId;
		public string[] RequiredStates;
		public TechItem Parent;
	}

	/// <summary>
	/// PlayerPrefs key prefix; the item's FileId character is appended to form the per-item key.
	/// </summary>
	public const string PPKey_PCount = "TIK_PCount_";
	
	[NonSerialized] public LevelData[] Levels;

	public char FileId = '#';
	public int OrderId;							// Initial display order

	public bool HideWhenMaxed;					// Don't show this item when it's maxed (onetimers)
	public bool HideOnIOS;						// Don't show on apple store (for avoiding regulation BS)
	public bool PersistInPlayerPrefs;			// Persist the purchase count (for game restarting)
	/// <summary>
	/// Template for every level; with MaxLevels 0 it is returned for every level request and no
	/// cache is built.
	/// </summary>
	public LevelData Default = new LevelData() { CostFactor = 4 };

	public int PurchaseCount;					// Persisted
	
	public int MaskId = 1; 	// 2^planetid; // Available on which planets

	public int BaseLevel;						// Base Level
	public int MaxLevels;                       // Maximum number of purchases before deactivation
    public LevelOverride[] LevelOverrides;

	[NonSerialized]
	private float purchaseTime = - 100;
    public float CostFactor = 4.0f;

	bool preprocessed;

	public int CurrentLevel { get { return this.PurchaseCount + this.BaseLevel; } }

	// Returns whether the tech is complete (no more levels to go)
	public bool IsComplete {
		// MaxLevels 0 means uncapped, so such an item never completes.
		get { return MaxLevels > 0 && PurchaseCount >= MaxLevels; }
	}

	public float TimeSincePurchase { get { return Time.time - this.purchaseTime; } }	

	/// <summary>
	/// Walks levels upward from PurchaseCount and stops at the first one whose requirements the
	/// game rejects, returning that index. Example: MaxLevels 5, PurchaseCount 2, level 3 unmet
	/// returns 3; all met returns 5.
	/// </summary>
	public int ComputeAvailableLevels() {
		if (MaxLevels == 0)
			return Int32.MaxValue; // no cap

		int a = PurchaseCount;
		for (;a < MaxLevels; a++) {
			LevelData lda = GetLevelData (a);
			if (!Singleton<Scene>.Instance.Game.RequirementsMet (lda.Requirements))
				break;
		}

		return a;
	}

	public void PushProductData(Product product) {
        if (Default.IAP.ProductId == product.definition.id) {
            Default.IAP.Product = product;
        }

        // Builds the level cache first so the loop below can tag levels; each level holds its own
        // copy of the IAPData struct, so updating Default alone would not reach levels that copied
        // it.
        GetLevelData(); // ensure we're preprocessed
        if (Levels != null) {
            for (int i = 0; i < Levels.Length; i ++) {
                if (Levels[i].IAP.ProductId == product.definition.id) {
                    Levels[i].IAP.Product = product;
                }
            }
        }
    }

	public LevelData GetLevelData() {
		return GetLevelData (this.PurchaseCount);
	}

	/// <summary>
	/// Negative ids and uncapped items get the template. Otherwise the first call fills Levels
	/// once, filling every field an override leaves empty from Default.
	/// </summary>
	public LevelData GetLevelData(int levelId) {
		if (MaxLevels == 0 || levelId < 0)
			return Default;

		if (!this.preprocessed) {
			this.preprocessed = true;
			this.Levels = new LevelData[MaxLevels];
			for (int i = 0; i < Levels.Length; i++) {
				// Searches overrides from the end so the last matching entry takes precedence.
				int lastOiid = LevelOverrides.Length - 1, oiid;
				for (; lastOiid >= 0; lastOiid--) {
					oiid = LevelOverrides [lastOiid].LevelId;
					if (oiid < 0 ? i >= -oiid : i == oiid)
						break; // found it
				} 

				LevelData ld = (lastOiid >= 0) ? LevelOverrides [lastOiid].Data : new LevelData ();
				// True when the level matched through a negative range rather than its exact
				// index; such levels always recompute their cost from the previous level, ignoring
				// any cost in the override.
				bool isonce = (lastOiid >= 0 && LevelOverrides [lastOiid].LevelId != i);

				if (string.IsNullOrEmpty (ld.Name))
					ld.Name = SetValue(Default.Name, new ValueData() { Value = i });
				if (string.IsNullOrEmpty (ld.Description))
					ld.Description = SetValue(Default.Description, new ValueData() { Value = i });
				if (ld.Upgrade == null)
					ld.Upgrade = Default.Upgrade;
				if (ld.CostFactor == 0)
					ld.CostFactor = Default.CostFactor;
				// Costs chain: level i uses the previous level's cost times its CostFactor, and
				// level 0 uses Default.Cost times its factor, so the loop must run in ascending
				// order.
				if (ld.Cost.ResourceId == Currency.Unknown || isonce)
				{
					ResourceSet rs = (i <= 0) ? Default.Cost : Levels[i - 1].Cost;
					ld.Cost = rs * ld.CostFactor;
				}
				if (!ld.IAP.IsValid)
					ld.IAP = Default.IAP;
				if (ld.Icon == null)
					ld.Icon = Default.Icon;

				if (ld.Bonus.BonusIntervalDays == 0)
					ld.Bonus = Default.Bonus;

				// CoordinatorId takes the larger of level and default, while prestige and tower
				// ids are inherited together only when both are zero on the level.
				ld.Requirements.CoordinatorId = Mathf.Max(ld.Requirements.CoordinatorId, Default.Requirements.CoordinatorId);
				if (ld.Requirements.Parent == null)
					ld.Requirements.Parent = Default.Requirements.Parent;
				if (ld.Requirements.PrestiegeId == 0 && ld.Requirements.TowerId == 0)
				    { ld.Requirements.PrestiegeId = Default.Requirements.PrestiegeId; ld.Requirements.TowerId= Default.Requirements.TowerId; }
				if (ld.Requirements.RequiredStates == null || ld.Requirements.RequiredStates.Length == 0)
					ld.Requirements.RequiredStates = Default.Requirements.RequiredStates;

				Levels[i] = ld;
			}

			// set %value% once more for template
			Default.Name = SetValue(Default.Name, new ValueData() { Value = -1});
			Default.Description = SetValue(Default.Description, new ValueData() { Value = -1});
		}	
		// Requests past the cache get a fresh struct carrying only name, icon and description;
		// cost, upgrade and IAP stay at their defaults.
		return (levelId >= Levels.Length)
			? new LevelData() { Name = Default.Name, Icon = Default.Icon, Description = Default.Description }
			: Levels[levelId];
	}	

	public struct ValueData {
		public float Value;
	}

	/// <summary>
	/// Shared by every call and cleared at the start of each one.
	/// </summary>
	static StringBuilder builder = new StringBuilder();
	/// <summary>
	/// Copies text outside {{ }} verbatim and replaces each expression with its rounded value
	/// formatted by UIGame.StringifyValue. A trailing S or ES inside the braces instead emits only
	/// a plural suffix: {{ValueS}} yields "s" for Value 2 and nothing for Value 1.
	/// </summary>
	public static string SetValue(string str, ValueData value) {
		const string escape = "{{", unescape = "}}";

		builder.Length = 0;
		int pos = 0;
		while (true) {
			int start = str.IndexOf (escape, pos);
			if (start == -1)
				break;
			int end = str.IndexOf (unescape, start);
			if (start > pos)
				builder.Append (str.Substring (pos, start - pos));

			start += 2;	// skip sign
			float v = Mathf.Round(SetValueOP(str, ref start, end, 0, value));
			if (String.CompareOrdinal (str, start, "ES", 0, "ES".Length) == 0) {
				start += 2;
				builder.Append (v != 1 ? "es" : String.Empty);
			}
			else if (String.CompareOrdinal (str, start, "S", 0, "S".Length) == 0) {
				start++;
				builder.Append (v != 1 ? "s" : String.Empty);
			}
			else
				builder.Append (UIGame.StringifyValue (v));
	
			// Resumes after the closing braces no matter where parsing stopped, so any unparsed
			// characters inside the braces are dropped.
			end+=2;		// skip sign
			pos = end;
		}

		if (pos < str.Length)
			builder.Append(str.Substring(pos, str.Length - pos));
		return builder.ToString ();
	}

	/// <summary>
	/// Operator levels: level 0 loops over * and /, and each operand is parsed at level 1, which
	/// loops over + and -, so 2*Value+1 evaluates as 2*(Value+1); within a level evaluation runs
	/// left to right.
	/// </summary>
	static char[][] _ops = {
		new char[] { '*', '/' },
		new char[] { '+', '-' },
	};

	/// <summary>
	/// Past the last operator level it reads a primary: a run of digits and dots, pow(a,b), a
	/// parenthesized expression or Value. Anything else logs an error and yields 0. start is
	/// advanced past whatever was consumed.
	/// </summary>
	static float SetValueOP(string str, ref int start, int end, int opL, ValueData value) 
	{
		if (opL >= _ops.Length) 
		{
			if (Char.IsNumber(str[start]))
			{
				int opend = start;
				for (; opend < end && (Char.IsNumber(str[opend]) || str[opend] == '.') ; opend++) { }

				float v1;
				try {
					v1 = float.Parse(str.Substring(start, opend - start), System.Globalization.CultureInfo.InvariantCulture);
					start = opend;
					return v1;
				} catch {
					Debug.LogError("Unable to parse num at " + str + "[" + start + "," + opend + "]");
				}
			}
			else if (String.CompareOrdinal (str, start, "pow(", 0, 4) == 0) 
			{
				int mid = start + 4;
				float lval = SetValueOP (str, ref mid, end, 0, value);
				// The separator character is consumed without being checked.
				char comma = str [mid++];	// skip ','
				float rval = SetValueOP (str, ref mid, end, 0, value);
				char paren = str [mid++]; // skip ')'
				start = mid;
				return Mathf.Pow (lval, rval);
			}
			else if (str [start] == '(') 
			{
				int mid = start + 1;
				float retv = SetValueOP (str, ref mid, end, 0, value);
				char paren = str [mid++]; // skip ')'
				start = mid;
				return retv;
			}
			else if (String.CompareOrdinal (str, start, "Value", 0, "Value".Length) == 0) {
				start += "Value".Length;
				return value.Value;
			}
				
			Debug.LogError("Unable to parse " + str + "[" + start + "," + end + "]");
			return 0;
		}

		float v = 0;
		// The '=' marker makes the first operand the initial value before any operator is applied.
		char lop = '=';
	loop:
		int opstart = start;
		float cv = SetValueOP(str, ref opstart, end, opL + 1, value);
		switch (lop) {
		case '=': v = cv; break;
		case '*': v *= cv; break;
		case '/': v /= cv; break;
		case '+': v += cv; break;
		case '-': v -= cv; break;
		default: break;
		}

		start = opstart;
		if (start < end && Array.IndexOf(_ops [opL], str [start]) != -1) 
		{
			lop = str [start];
			start++;
			goto loop;
		}

		return v;
	}

	[ContextMenu("Notify Purchase")]
	public void NotifyPurchased() {
		this.PurchaseCount++;

		try {
			if (this.PersistInPlayerPrefs) {
				PlayerPrefs.SetInt(PPKey_PCount + this.FileId, this.PurchaseCount);
				PlayerPrefs.Save();
			}
		} catch {
			Debug.LogError("Failed to save " + this.name + " to PP");
		} 

		this.purchaseTime = Time.time;
		Singleton<Scene>.Instance.NotifySaveAction();
		
		Singleton<Scene>.Instance.Game.NotifyPurchase(this);
	}

	public void ResetPurchaseCount() {
		this.PurchaseCount = 0;
		purchaseTime = Time.time;
		Singleton<Scene>.Instance.NotifySaveAction();
	}

	/// <summary>
	/// Applies the upgrade of each of the first min(maxLevel, PurchaseCount) levels once, in level
	/// order, skipping levels without an upgrade.
	/// </summary>
	public Upgrade.StateData Apply(Upgrade.StateData state, int maxLevel = 1000000) {
		maxLevel = Mathf.Min (maxLevel, PurchaseCount);
		for (int i = 0; i < maxLevel; i++) {
			LevelData ld = GetLevelData (i);
			if (ld.Upgrade == null)
				continue;
			state = ld.Upgrade.Apply (state, 1);
		}
		return state;
	}

	public static bool Serialize(Serializer serializer, TechItem item) {
		// Returns true only when the count read back differs from the item's current one, which
		// happens on load rather than save; a restored count is raised to the PlayerPrefs value if
		// that is higher, and PlayerPrefs errors are ignored. The byte form keeps only the low 8
		// bits of the count.
		int pcount = (item != null) ? item.PurchaseCount : 0;
		// The count is stored as an int from format version 6 onward; older saves hold one byte.
		int v = serializer.Version >= 6 ? serializer.SerializeInline (pcount) : serializer.SerializeInline ((byte)pcount);
		if (item != null && item.PurchaseCount != v)
		{
			int pc = v;
			try {
				if (item.PersistInPlayerPrefs)
					pc = Mathf.Max(pc, PlayerPrefs.GetInt(PPKey_PCount + item.FileId, pc));
			} catch {}

			item.PurchaseCount = pc;

            return true;
		}

		return false;
	}

	bool ISerializedItemChar.Serialize(Serializer serializer) {
		return TechItem.Serialize(serializer, this);
	}
	char ISerializedItemChar.FileId => FileId;

	/// <summary>
	/// An item counts as notable once it has been bought at least once.
	/// </summary>
	bool ISerializedItemNotable.IsNotable => PurchaseCount > 0;
}
