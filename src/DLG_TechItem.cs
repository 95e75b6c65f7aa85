/*
 * Shows the details of one technology item: InitialiseAndShow stores the item, sets its icon and
 * opens the dialog, and LateUpdate then refills the name, description, purchase count, level and
 * two effect lines every frame. Closing ends the camera modification held in camModifier.
 */
using UnityEngine;
using UnityEngine.UI;


public class DLG_TechItem : DialogBox
{
	[System.NonSerialized]
	public TechItem					Item;

	public DynamicTextSet			DynamicText;
	public Image					Icon;

	private CameraManager.Modification camModifier;


	public void Awake()
	{
		base.Awake();
		DynamicText.Initialise();
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		var camManager = Singleton<Scene>.Instance.CameraManager;
		camManager.EndModification(ref camModifier, 0.3f);

		base.Deactivate();
	}


	public void InitialiseAndShow(TechItem item)
	{
		Item		= item;
		Icon.sprite	= Item.GetLevelData().Icon;
		Show();
	}

	public void LateUpdate()
	{
		base.LateUpdate();

		var		levelData = Item.GetLevelData();
		var		upgrade = levelData.Upgrade;

		if (upgrade == null)
		{
			// Level data without its own upgrade falls back to the item's default upgrade, so the
			// effect lines always have an upgrade to format.
			upgrade = Item.Default.Upgrade;
		}

		// current is read from the game's whole technology state and goes to EffectT; next comes
		// from applying this item to Upgrade.StateData.Identity and goes to EffectI.
		Upgrade.UpgradeMeta		current = upgrade.GetMeta(Singleton<Game>.Instance.Technology.State);

		Upgrade.UpgradeMeta		next = upgrade.GetMeta(Item.Apply(Upgrade.StateData.Identity, 1000000));

		DynamicText.SetDynamic("Name", levelData.Name);
		DynamicText.SetDynamic("Desc", levelData.Description);
		DynamicText.SetDynamic("BuyCount", Item.PurchaseCount);
		DynamicText.SetDynamic("Level", UIGame.StringifyValue(Item.CurrentLevel, false));
		DynamicText.SetDynamic("EffectI", UITechItem.FormatField(next.Field, next.CurrentValue));
		DynamicText.SetDynamic("EffectT", UITechItem.FormatField(current.Field, current.CurrentValue));
		DynamicText.Push();
	}
}
