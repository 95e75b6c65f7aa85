/*
 * Walks a mech along a path and flies short-lived missiles from its barrels. Whenever the walker
 * is invalid, as on the first update, a new one starts at a random distance up to 100 along the
 * path. Each update then advances it by Speed per second. Missiles follow a spreading curve for
 * two seconds and are destroyed without an explosion.
 */
using UnityEngine;
using System.Collections.Generic;

public class MechLogic4 : MonoBehaviour
{
	public Transform MissilePrefab;
	public Transform[] Barrels;
	public Animator Animator;
	public Pathing Pathing;
	private Pathing.Walker walker;
	public float Speed = 2f;

	private List<ItemInstance> missiles = new List<ItemInstance>();

	public void Update()
	{
		if (!this.walker.IsValid)
		{
			this.walker = this.Pathing.BeginWalker();
			this.walker.MoveForward(Random.Range(0f, 100f));
		}

		this.walker.MoveForward(Time.deltaTime * this.Speed);
		this.walker.PushToTransform(this.transform, 0.5f);

		for (int i = 0; i < missiles.Count; i++)
		{
			var missile = missiles[i];
			var airtime = Time.time - missile.CreateTime;

			const float duration = 2f;
			var progress = airtime / duration;

			missile.Transform.position = this.GetPosition(missile, airtime);

			missile.Transform.LookAt(this.GetPosition(missile, airtime + 0.1f));

			if (progress >= 1f)
			{
				Object.Destroy(missile.Transform.gameObject);
				missiles.RemoveAt(i--);
			}
		}
	}

	private Vector3 GetPosition(ItemInstance missile, float airtime)
	{
		// The instance ID gives each missile a fixed spread. For example, ID 7 gives right 0.8
		// (2/2.5) and forward 1/3, and negative IDs spread the other way.
		var guid = missile.Transform.GetInstanceID();

		var randomDir = (Vector3.up * 0.3f) +
			Vector3.right * (guid % 5) / 2.5f +
			Vector3.forward * (guid % 6) / 3f;

		// The spread term is scaled by airtime, so the path bends further from the barrel
		// direction as time passes.
		return missile.FirePosition + (missile.FireDirection + randomDir * airtime / 2f) * airtime * 6f;
	}

	public void NotifyHit()
	{
		this.Animator.Play("Hit", 1);
	}

	public void Shoot(int barrelId)
	{
		var emitter = this.Barrels[barrelId];

		var missile = UnityExt.Instantiate<Transform>(MissilePrefab, this.transform.parent, true, true);
		missile.position = emitter.position;
		missile.rotation = emitter.rotation;
		missile.localScale = this.transform.localScale;

		this.missiles.Add(new ItemInstance
			{
				Transform = missile,
				FirePosition = emitter.position,
				FireDirection = emitter.forward,
				CreateTime = Time.time,
			});
	}

	public void PlayStomp()
	{
	}

	public void PlayReload()
	{
	}

	private class ItemInstance
	{
		public Transform Transform;

		public Vector3 FirePosition;

		public Vector3 FireDirection;

		public float CreateTime;
	}
}
