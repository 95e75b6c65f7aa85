/*
 * Stage for the castle: it borrows the castle object from the SR_S4_Castle holder once that
 * exists, reparents it here, and shows the dragon only while the castle reports hatched.
 * QueueAnimation opens a busy token and sets a flag so the next hatch plays the dragon's hatch.
 * The token is released when the stage is deactivated, or each frame after three seconds of
 * activation. Income per attack scales with the castle level from game stats.
 */
using UnityEngine;

public class SCastle : Stage
{
	public ECastle Castle;
	public EDragon Dragon;
	public Transform NonGlobe;

	/// <summary>
	/// Scaled by level in GetIncomePerAttack: at level 3 the income is 3 × 1284000 = 3852000 of the
	/// standard currency.
	/// </summary>
	public ResourceSet IncomePerAttackLevel = new ResourceSet(Currency.Standard, 1284000);

	//time of attack
	public float AttackInterval = 3;

	private bool isAnimating;
	private Scene.Busy animBusy = new Scene.Busy(-1);
	public bool IsAnimationWaiting { get { return animBusy.IsValid; } }
	public int Level { get { return Game.Stats.CastleLevel; } }
	public ResourceSet GetIncomePerAttack() { return IncomePerAttackLevel * Level; }

	public void Awake()
	{
		Dragon.gameObject.SetActive(false);
	}

	public override bool TryLoad()
	{
		SR_S4_Castle.Require();
		// Loading fails until the castle scene holder exists.
		if (SR_S4_Castle.Instance == null)
			return false;

		return base.TryLoad();
	}

	public override void NotifyActivation(bool active)
	{
		SR_S4_Castle.Require();
		base.NotifyActivation(active);
		// Clear bosses if we get turned off
		if (!active)
		{
			animBusy.Dispose();
			isAnimating = false;
		}
	}

	private void TryGetObjects()
	{
		SR_S4_Castle.Require();
		SR_S4_Castle scene = SR_S4_Castle.GetInstance();
		if (scene != null)
		{
			// Runs from Update until Castle is set; Initialise is called after the castle is moved
			// under this stage.
			Castle = scene.Castle;
			Castle.transform.SetParent(transform, false);
			Castle.Initialise(this);
			scene.MechTransform.SetParent(NonGlobe, false);
		}
	}

	public void Update()
	{
		if (Castle == null)
			TryGetObjects();

		if (TimeSinceActivation > 3)
			animBusy.Dispose();
	}

	public void LateUpdate()
	{
		if (Castle != null)
		{
			// Acting only on a change means NotifyHatch fires once per hatch, and only when an
			// animation was queued.
			bool isActive = Castle.Hatched;
			if (isActive != Dragon.gameObject.activeSelf)
			{
				Dragon.gameObject.SetActive(isActive);
				if (isActive && isAnimating)
					Dragon.NotifyHatch();
			}
		}
	}

	public override void Prestige()
	{
		base.Prestige();
		// The castle starts again from level 0, with its egg unhatched.
		if (Castle != null)
			Castle.SetHatched(false);
	}

	public void QueueAnimation()
	{
		animBusy = new Scene.Busy(Scene.BusyId_Castle);
		isAnimating = true;
	}
}
