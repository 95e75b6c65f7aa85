/*
 * Shows details for a tower type and can zoom the camera toward a particular tower.
 * InitialiseAndShow works out the type, stores the tower and opens the dialog; Activate then
 * starts a camera modification aimed at that tower, and Deactivate ends it. LateUpdate reads the
 * tower's purchase record from Game.Stats every frame to show its costs, buy count and income.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class DLG_TowerHold : DialogBox
{
	[NonSerialized]
	public ETower					Tower;
	[NonSerialized]
	public TowerType				Type;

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

		if (Tower != null) {
			var CamManager	= Singleton<Scene>.Instance.CameraManager;
			Vector3			dir = -CamManager.MainCamera.transform.forward;
			float			distance = 0.2f;

			// Always take the direction towards specific tower rather than forward only
			dir = (CamManager.MainCamera.transform.position - Tower.transform.position).normalized;

			// The modification is only started when a tower instance was given; a type shown on
			// its own leaves the camera alone.
			camModifier		= CamManager.BeginModification(dir, Quaternion.identity, distance, float.MaxValue);
		}
	}

	public override void Deactivate()
	{
		var camManager = Singleton<Scene>.Instance.CameraManager;
		camManager.EndModification(ref camModifier, 0.3f);

		base.Deactivate();
	}


	public void InitialiseAndShow(TowerType type, ETower instance = null)
	{
		// A caller may pass only the instance, and the type is then taken from it; at least one of
		// the two must be non-null, because Type.Display is read just below.
		if (type == null && instance != null) {
			type = instance.Type;
		}

		Tower		= instance;
		Type		= type;
		Icon.sprite	= Type.Display.Icon;
		Show();
	}

	public void LateUpdate()
	{
		base.LateUpdate();

		var				game = Singleton<Game>.Instance;
		// Standard and premium purchases are counted separately, so each cost comes from its own
		// buy count.
		var             towerData = game.Stats.Towers[game.GetTowerId(Type)];

		DynamicText.SetDynamic("Name", Type.Display.Name);
		DynamicText.SetDynamic("Desc", Type.Display.Description);
		DynamicText.SetDynamic("BuyCount", towerData.BuyCountTotal);
		DynamicText.SetDynamic("CostS", UIGame.StringifyValue(Type.GetStandardCost(towerData.BuyCount_Standard).Amount, false));
		DynamicText.SetDynamic("CostP", UIGame.StringifyValue(Type.GetPremiumCost(towerData.BuyCount_Premium).Amount, false));
		DynamicText.SetDynamic("Income", UIGame.StringifyValue(Singleton<Game>.Instance.EstimateIncomePerSecond(Type), true));
		DynamicText.Push();
	}
}
