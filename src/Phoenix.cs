/*
 * A flying entity that follows a path and drops a reward bag when tapped. After an optional Delay
 * it shows itself and walks its Pathing.Walker each frame, and it is removed when the path ends. A
 * first tap hides the body, and UpdateBagDrop then moves the bag to the ground over time and
 * delivers currency once. InitialiseManager must be called first, because tapping and Kill both
 * use the manager.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Phoenix : Entity
{
	public Transform Body;
	public Transform Bag;
	public float Delay;
	public AnimationCurve A_BagScale;
	
	[NonSerialized]
	public PhoenixManager Manager;
	public AudioSourceRandomizer Sound_SpawnBird;
	public AudioSourceRandomizer Sound_TapBird;
	public IncomeDisplay IncomeDisplay;
	
	public float Speed = 10f;
	public float BonusFactor = 1f;

	Pathing.Walker walker;
	/// <summary>
	/// A value of -1 means not tapped; any other value is the Time.time of the tap.
	/// </summary>
	float tapTime = -1f;
	
	public Phoenix()
	{
		EnableTapInteract();
	}

	public bool IsTapped { get { return tapTime != -1f; } }
	public float TimeSinceTap { get { return Time.time - tapTime; } }
	
	public void OnDisable()
	{
		if(IsTapped)
		{
			// Moves the tap time far into the past, so the UpdateBagDrop call that follows sees a
			// long elapsed tap.
			tapTime = -1000f;
			UpdateBagDrop();
		}
	}
	
	public void InitialiseManager(PhoenixManager _manager, Pathing.Walker _walker)
	{
		Manager = _manager;
		walker = _walker;
		
		Sound_SpawnBird.PlayOrNull();
		
		// Body and bag start hidden when Delay is non-zero, and Update shows them once
		// TimeSinceSpawn reaches Delay.
		Body.gameObject.SetActive(Delay == 0f);
		Bag.gameObject.SetActive(Delay == 0f);
	}
	
	public void Update()
	{
		if(TimeSinceSpawn < Delay)
			return;
		
		if(IsTapped == false && Bag.gameObject.activeSelf == false)
		{
			Body.gameObject.SetActive(true);
			Bag.gameObject.SetActive(true);
		}
		
		if(IsTapped == true)
		{
			UpdateBagDrop();
		}
		else
		{
			// Speed is in world units per second; the transform looks 0.1 units ahead to set its
			// facing.
			walker.MoveForward(Speed * Time.deltaTime);
			walker.PushToTransform(transform, 0.1f);
			
			if(walker.IsAtEnd)
			{
				Kill();
			}
		}
	}
	
	void UpdateBagDrop()
	{
		float tapDuration = TimeSinceTap;
		float easing = Easing.StatefulPowerIn(tapDuration - 0.4f, Time.deltaTime, strength: 6);
		
		Stage stage = Game.World.Stage;
		// The drop target is the bag position flattened to height 0, or the nearest point on the
		// stage's sphere collider when there is one.
		Vector3 bagDropPosition = Bag.transform.position.XZ().Y(0f);
		if(stage.SphereCollider != null)
		{
			bagDropPosition = stage.SphereCollider.ClosestPoint(Bag.transform.position);
		}
		
		if(tapDuration > 0f)
		{
			Bag.transform.localScale = Vector3.one * A_BagScale.Evaluate(tapDuration);
			Bag.transform.position = Vector3.Lerp(Bag.transform.position, bagDropPosition, easing);
		}
		
		// Checking that the bag is still active makes the reward deliver only once.
		if(easing >= 1f && Bag.gameObject.activeSelf == true)
		{
			Bag.gameObject.SetActive(false);
			
			// A 25% chance gives premium currency of ceil(0.5 × BonusFactor), which is 1 at factor
			// 1. Otherwise it gives standard currency worth 30 seconds of income with a floor of
			// 1000, times BonusFactor; an income of 50 per second gives 1500.
			ResourceSet set = UnityEngine.Random.value < 0.25f
							? new ResourceSet(Currency.Premium, Mathf.Ceil(0.5f * BonusFactor))
							: new ResourceSet(Currency.Standard, Mathf.Max(1000, Game.EstimateIncomePerSecond() * 30) * BonusFactor);
			
			Game.Deliver(new Game.ResourceDelivery(set, 0.8f, set.ResourceId != Currency.Standard ? 0.5f : 1f)
							.SetSourceWorld(bagDropPosition)
							.MakeBounce(new Vector3(1, 0, 1), Vector3.zero), true);
			
			if(IncomeDisplay != null)
			{
				IncomeDisplay.Create(Container.transform, bagDropPosition, set);
			}
			
			Kill();
		}
	}
	
	public override bool NotifyTapped(Ray ray)
	{
		// Taps after the first go to the base handler.
		if(IsTapped == true)
			return base.NotifyTapped(ray);
		
		tapTime = Time.time;
		Body.gameObject.SetActive(false);
		
		Manager.PoofParticles.transform.position = transform.position;
		Manager.PoofParticles.Play();
		Sound_TapBird.PlayOrNull();
		
		return true;
	}
	
	void Kill()
	{
		Manager.Remove(this);
		Destroy(gameObject);
	}
}
