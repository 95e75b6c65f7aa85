/*
 * Places a mech according to a level value and flies missiles from its barrels to the globe's
 * explosion points. Shoot records each missile's fire position, direction and time. Update moves
 * each missile along a curve and, after MissileDuration, explodes it at its target and destroys
 * it. OnDisable destroys any missiles still in flight.
 */
using UnityEngine;
using System.Collections.Generic;

public class MechLogic : MonoBehaviour
{
	const float MissileDuration = 0.9f;
	public const float StartLevel = 13f;

	public SGlobe Globe;
	public Transform MissilePrefab;
	public Transform[] Barrels;
	public Transform[] TargetPoints;
	public Transform[] ExplosionPoints
	{
		get
		{
			return this.Globe.ExplosionPoints;
		}
	}

	public Animator Animator;
	public float LevelFactor = 3f;
	public float MoveFactor = 5f;
	public float ScaleFactor = 5f;

	private Vector3 startPosition;
	private Vector3 startScale;

	public AudioSourceRandomizer Sound_Stomp;
	public AudioSourceRandomizer Sound_Reload;
	public AudioSourceRandomizer Sound_ArtilleryShoot;

	public void Awake()
	{
		startPosition = transform.localPosition;
		startScale = transform.localScale;
		MissilePrefab.gameObject.SetActive(false);
	}

	private List<ItemInstance> missiles = new List<ItemInstance>();

	public class ItemInstance
	{
		public Transform Transform;
		public Vector3 FirePosition;
		public Vector3 FireForward;
		public float CreateTime;
	}

	public void OnDisable()
	{
		for (int i = 0; i < this.missiles.Count; i++)
		{
			var missile = this.missiles[i];
			Object.Destroy(missile.Transform.gameObject);
			this.missiles.RemoveAt(i--);
		}
	}

	public void SetLevelF(float level)
	{
		// With the defaults, level 3 gives delta 0.5. The mech then sits 2.5 units back along its
		// forward direction at 0.6 of its start scale, from Lerp(0.2, 1, 0.5). Negative levels
		// give delta 0, the smallest and furthest-back pose, and delta only nears 1 as the level
		// grows.
		var delta = level >= 0f ? level / (level + LevelFactor) : 0f;
		transform.localPosition = startPosition + transform.forward * MoveFactor * (delta - 1f);
		transform.localScale = startScale * Mathf.Lerp(1f / ScaleFactor, 1f, delta);
	}

	public void Update()
	{
		if (Globe == null)
			return;

		for (int i = 0; i < missiles.Count; i++)
		{
			var missile = missiles[i];
			// The target index comes from the hash of CreateTime, so each missile keeps the same
			// explosion point for its whole flight.
			var targetIndex = missile.CreateTime.GetHashCode() % this.ExplosionPoints.Length;
			var epos = this.ExplosionPoints[targetIndex];

			var airtime = Time.time - missile.CreateTime;

			var progress = airtime / MissileDuration;
			missile.Transform.position = GetMissilePositionAt(missile, epos, airtime);

			// Looking at the point 0.05 s ahead turns the missile along its direction of travel.
			missile.Transform.LookAt(GetMissilePositionAt(missile, epos, airtime + 0.05f));
			missile.Transform.localScale = Vector3.Lerp(transform.localScale, startScale * 0.3f, progress);

			if (progress >= 1f)
			{
				Globe.CreateExplosion(epos.position, epos.rotation);

				// The trail particles are detached and stop emitting before the missile is
				// destroyed. They are removed 0.3 s later, so the trail fades out instead of
				// vanishing.
				var particles = missile.Transform.GetComponentInChildren<ParticleSystem>();
				var particleEmit = particles.emission;
				particleEmit.enabled = false;
				particles.transform.SetParent(transform);
				Object.Destroy(particles.gameObject, 0.3f);

				Object.Destroy(missile.Transform.gameObject);
				missiles.RemoveAt(i--);
			}
		}
	}

	private Vector3 GetMissilePositionAt(ItemInstance missile, Transform epos, float airtime)
	{
		var progress = airtime / MissileDuration;
		// Blends a free arc into the target by progress. The arc is the barrel launch plus drift
		// and lift terms that grow with time. Because the lerp is unclamped, the missile lands
		// exactly on the target at progress 1.
		return Vector3.LerpUnclamped(missile.FirePosition + missile.FireForward * airtime * 12f + Vector3.forward * airtime * airtime * 10f + Vector3.up * progress * progress * 3f,
				epos.position, progress);
	}

	public void NotifyHit()
	{
		Animator.Play("Hit", 1);
	}

	public void Shoot(int barrelId)
	{
		var emitter = this.Barrels[barrelId];

		var missile = UnityExt.Instantiate<Transform>(MissilePrefab, transform.parent, true, true);
		missile.position = emitter.position;
		missile.rotation = emitter.rotation;
		missile.localScale = transform.localScale;

		missiles.Add(new ItemInstance
			{
				Transform = missile,
				FirePosition = emitter.position,
				FireForward = emitter.transform.forward,
				CreateTime = Time.time,
			});

			Sound_ArtilleryShoot.PlayOrNull();
	}

	public void PlayStomp()
	{
		Sound_Stomp.PlayOrNull();
	}

	public void PlayReload()
	{
		Sound_Reload.PlayOrNull();
	}
}
