/*
 * Groups the TechItems under this object into a tree whose Upgrade.StateData is built on top of an
 * optional Inherit parent. Require lazily gathers items, registers with the parent, seeds State
 * and adds DefaultUpgrades; Purchase charges for an item through a store product, in-game
 * resources or a payment link, and purchase count changes become Add or Remove calls for level
 * upgrades. Every change recomputes State from the parent's State plus the active upgrade list,
 * stamps UpdateId and cascades into child trees, while HoldChanges defers the recompute until the
 * outermost hold is disposed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public abstract class Technology : MonoBehaviour
{
	/// <summary>
	/// Static and shared by every tree, so UpdateId values increase across all of them.
	/// </summary>
	static int _transactionId = 0;

    /* The technologies that inherit from this one.
	 */
	private List<Technology> children = new List<Technology>();

	public Game Game;
	[HideInInspector] public TechItem[] Items;

	public int UpdateId { get; private set; } // The update stamp for the active upgrades

    public Technology Inherit;				// The technology set that this builds on top of
	
	[SerializeField]						// Serialized so it can be viewed in the inspector
	public Upgrade.StateData State;			// The active upgrades

	public Upgrade[] DefaultUpgrades;		// Initial set of upgrades to apply
	private List<Upgrade> activeUpgrades = new List<Upgrade>();

	struct UpgradeItem { public Upgrade Upgrade; public int Count; }
	private List<UpgradeItem> ugItems = new List<UpgradeItem>();

	private bool ready;

	/// <summary>
	/// Every public entry point also calls Require, and the ready flag makes repeat calls no-ops,
	/// so Awake order across objects does not matter.
	/// </summary>
	public void Awake() { Require(); }
	public void Require()
	{
		if (this.ready)
			return;
		this.ready = true;

		// set items
		Items = GetComponentsInChildren<TechItem>();
		Items.CheckDuplicatesChar();

        // inherit from parent
        if (this.Inherit != null)
        {
            // Registers before the parent initializes so the parent's later recomputes cascade
            // into this tree.
            this.Inherit.children.Add(this);
			this.Inherit.Require();
            this.State = this.Inherit.State;
        }
        else {
	 		this.State = Upgrade.StateData.Identity;
        }

        // Purchase all the default upgrades (ex. ones that do not have a cost)
        using (new HoldChanges(this))
        {
            for (int i = 0; i < this.DefaultUpgrades.Length; i++)
                this.Add(this.DefaultUpgrades[i], isNewPurchase: true);
        }
    }	

	/// <summary>
	/// Remembers the intercept from the last Purchase so a later NotifyPurchased for the same item
	/// without one can reuse it.
	/// </summary>
	private TechItem _intercept_item;
	private IUpgradeIntercept _intercept_intercept;

    /// <summary>
    /// New purchases run the upgrade's one-time Activate with the multiplier; the upgrade is then
    /// appended to the active list, where repeats stack.
    /// </summary>
    public void Add(Upgrade upgrade, bool isNewPurchase = false, IUpgradeIntercept intercept = null, float multiplier = 1) {
        if (upgrade == null)
            return;
        
		this.Require();
		if (isNewPurchase) {
			Debug.Log("Activating: " + upgrade + " for the first time!");

			// This is a brand new upgrade so perform a one-time activation
			upgrade.Activate(this.Game, this, multiplier, intercept);
		}

		// Add it to the list of currently active upgrades
		this.activeUpgrades.Add (upgrade);
		this.NotifyUpgradesChanged ();
	}

	/// <summary>
	/// List.Remove drops only the first matching entry, so one stacked copy is removed per call.
	/// </summary>
	public void Remove(Upgrade upgrade) {
		if (upgrade == null)
			return;
		
		// Remove it from the list of currently active upgrades
		this.activeUpgrades.Remove (upgrade);
		this.NotifyUpgradesChanged ();
	}

	/// <summary>
	/// Items not owned here are passed up to the Inherit tree. A store product only starts a store
	/// purchase and reports true; a resource purchase consumes the cost, calls a static Java method
	/// on an Android class and notifies; otherwise a non-null payment link is opened and the
	/// purchase is notified.
	/// </summary>
	public bool Purchase(TechItem item, IUpgradeIntercept intercept = null) 
    {
		Debug.Log ("Technology-----Purchase----1");
		if (Array.IndexOf(Items, item) == -1)
            return Inherit.Purchase(item, intercept);
        
		this._intercept_item = item;
		this._intercept_intercept = intercept;

        TechItem.LevelData ld = item.GetLevelData ();
        
        bool purchased = false;
        if (ld.IAP.IsValid) {
		    Debug.Log ("Technology-----Purchase----2");
            Singleton<Scene>.Instance.PurchaseManager.PurchaseProductID(ld.IAP.ProductId);
            purchased = true;
        } else if (!item.IsComplete && Game.Consume(ld.Cost)) {
			new AndroidJavaClass("com.quararix.toutiaoads.Ads").CallStatic("ShowFullScreenVideo");
            NotifyPurchased(item, intercept);
            purchased = true;
        } else {
			Debug.Log("Technology-----Purchase----4");
			string link = Game.GetPaymentURL(ld.Cost);
            if (link != null) {
                Application.OpenURL(link);
                NotifyPurchased(item, intercept);
                purchased = true;
            }
        }

        return purchased;
    }

	// Must be called: as Transaction
	public void Reset(TechItem item) 
	{
		// Reset lowers the count, so the notification below removes the upgrades of every level
		// from the new count up to the old one.
		int oldpc = item.PurchaseCount;
		item.ResetPurchaseCount ();

		using (new HoldChanges(this))
			NotifyPurchaseCountChanged (item, oldpc, item.PurchaseCount, true, null);
	}

	public virtual void NotifyPurchased(TechItem item, IUpgradeIntercept intercept = null)
    {
		Require();

		if (this._intercept_item == item && intercept == null)
			intercept = this._intercept_intercept;
		
		// The old count is captured before incrementing so exactly the newly bought level's
		// upgrade gets added.
		int oldpc = item.PurchaseCount;
		item.NotifyPurchased ();

		using (new HoldChanges(this))
			this.NotifyPurchaseCountChanged (item, oldpc, item.PurchaseCount, true, intercept);
		NotifyUpgradesChanged ();
	}

	/// <summary>
	/// Parent items come before this tree's items. Example: a parent with 3 items and this tree
	/// with 2 gives an array of 5 with the parent's first. With itemList given, items are appended
	/// to it and null is returned.
	/// </summary>
	public TechItem[] GetItems(bool includeInherited, List<TechItem> itemList = null)
	{
		if (includeInherited && this.Inherit != null) {
			TechItem[] inherited = this.Inherit.GetItems (true, itemList);
			if (itemList != null) {
				for (int i = 0; i < Items.Length; i++)
					itemList.Add (Items [i]);
				return null;
			}

			TechItem[] all = new TechItem[inherited.Length + Items.Length];
			Array.Copy (inherited, 0, all, 0, inherited.Length);
			Array.Copy (Items, 0, all, inherited.Length, Items.Length);
			return all;
		}

		if (itemList != null) {
			for (int i = 0; i < Items.Length; i++)
				itemList.Add (Items [i]);
			return null;
		}

		return Items;
	}

	/// <summary>
	/// Searches this tree first, then up the Inherit chain when requested; logs an error and
	/// returns null when nothing matches.
	/// </summary>
	public TechItem GetItem(string name, bool includeInherited = false)
	{
		for (int i = 0; i < Items.Length; i++)
			if (Items [i].name == name)
				return Items [i];

		if (includeInherited && this.Inherit != null)
			return this.Inherit.GetItem (name, includeInherited);

		Debug.LogError ("Failed to find tech " + name);
		return null;
	}

	public void MarkUpgradesDirty() {
		this.NotifyUpgradesChanged();
	}

	/* Recalculates and applies all the upgrades
	 */
	[ContextMenu("Update state")]
	protected void NotifyUpgradesChanged()
	{
		// Upgrade changes are frozen until dispose
		if (this.holds > 0) {
			this.dirty = true;
			return;
		}

		Upgrade.StateData state = Upgrade.StateData.Identity;
		if (this.Inherit != null) {
			this.Inherit.Require ();
			state = this.Inherit.State;
		}

		this.dirty = false;

		state = this.ApplyUpgrades (this.activeUpgrades, state);
		this.State = state;

		this.UpdateId = ++_transactionId;

		this.children.ForEach(child => child.NotifyUpgradesChanged());
	}

	/// <summary>
	/// Groups identical upgrades in first-seen order and applies each group its count times, so an
	/// active list A, B, A applies A, A, B. ugItems is scratch storage emptied before returning.
	/// </summary>
	protected virtual Upgrade.StateData ApplyUpgrades(List<Upgrade> upgrades, Upgrade.StateData state) 
	{
		// Count how many of each upgrade are currently active

		for (int i = 0; i < upgrades.Count; i++) 
		{
			Upgrade ug = upgrades [i];
			int j;
			for (j = 0; j < this.ugItems.Count; j++) 
				if (this.ugItems[j].Upgrade == ug)
					break;
			if (j >= this.ugItems.Count)
				this.ugItems.Add (new UpgradeItem () { Upgrade = ug, Count = 0 });

			UpgradeItem uitem = this.ugItems [j];
			uitem.Count++;
			this.ugItems [j] = uitem;
		}
			
		// Apply all the active upgrades
		for (int i = 0; i < this.ugItems.Count; i++) 
		{
			UpgradeItem uitem = this.ugItems [i];
			Upgrade ug = uitem.Upgrade;
			for (int j = 0; j < uitem.Count; j++)
				state = ug.Apply (state);
		}
		
		this.ugItems.Clear ();
		return state;
	}

	public bool HasAbility(int abilityId) {
		// The shift count for a ulong uses only its low 6 bits, so ids are meaningful from 0 to
		// 63.
		return ((this.State.AbilityMask & ((ulong)1 << abilityId)) != 0);
	}

	private int holds;
	private bool dirty;

	/* Used to delay the recalculation of upgrades so that they can be
	 * done in bulk.
	 */
	public struct HoldChanges : IDisposable 
	{
		public readonly Technology Technology;
		public HoldChanges(Technology tech, bool force = false) {
			this.Technology = tech;
			if (this.Technology != null) {
				this.Technology.holds++;
				if (force)
					this.Technology.MarkUpgradesDirty ();
			}
		}

		public void Dispose() {
			if (this.Technology != null) {
				this.Technology.holds--;
				if (this.Technology.holds == 0 && this.Technology.dirty)
					this.Technology.NotifyUpgradesChanged ();
			}
		}
	}

	/// <summary>
	/// Each notable item's count is written or restored, then the difference becomes Add or Remove
	/// calls without activation, all under one hold so State is recomputed once.
	/// </summary>
	public static void Serialize(Serializer serializer, Technology tree) 
	{
		using (new SerializerDebug (serializer, "Tech" + tree))
		{
			if (tree != null) tree.Require ();

			using (var notable = new SerializerNotable<TechItem> (serializer, (tree != null) ? tree.Items : null)) 
			using (new Technology.HoldChanges(tree))
			{
				for (int i = 0; i < notable.Count; i++) 
				{
					var item = notable.Get (i);
					int pco = (item != null) ? item.PurchaseCount : 0;
					TechItem.Serialize (serializer, item);
					int pcn = (item != null) ? item.PurchaseCount : 0;

					if (tree != null)
						tree.NotifyPurchaseCountChanged (item, pco, pcn);
				}
			}
		}
	}

	/// <summary>
	/// Example: 2 to 4 adds the upgrades of levels 2 and 3, each with the level's current bonus
	/// factor (1 when no bonus runs); 4 to 1 removes those of levels 1, 2 and 3.
	/// </summary>
	protected void NotifyPurchaseCountChanged(TechItem item, int oldpcount, int newpcount, bool isNewPurchase = false, IUpgradeIntercept intercept = null)
	{
		// Apply any upgrades that have been gained
		for (int i = oldpcount; i < newpcount; i++)
		{
			TechItem.LevelData levelData = item.GetLevelData (i);
			var bonusData = levelData.Bonus.GetBonusData ();
			Add(levelData.Upgrade, isNewPurchase, intercept, bonusData.Factor);
		}
		
		// Unapply any upgrades that have been deactivated
		for (int i = newpcount; i < oldpcount; i++)
			Remove(item.GetLevelData(i).Upgrade);
	}
}
