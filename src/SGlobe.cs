/*
 * Stage that drives the mech scene: it fetches the mech and strip generators from the SR_OrcMech
 * holder, spins the terrain about X and asks the generators to fill ahead of the spin. Each Update
 * moves towers by a sway, explosion push and mutual spacing, then settles towers not being dragged
 * onto the sphere or flat ground, inside the placement area. Explosions from CreateExplosion are
 * kept with their creation time; their push fades over 1.5 s and they are destroyed after 1.9 s.
 * LateUpdate maps the game level to sky colour and mech level.
 */
using System.Collections.Generic;
using UnityEngine;

public class SGlobe : Stage
{
	public float TerrainScrollRate = -50;
	/// <summary>
	/// Used both as the settle easing time and, at two thirds of it, as the point where drop
	/// animations switch to DropHit.
	/// </summary>
	public const float DropDuration = 0.3f;

	public float Radius = 10;

	public Transform Terrain;
	public MechLogic Mech;

	public SGStripGen[] Strips;

	public Transform ExplosionPrefab;
	public Transform[] ExplosionPoints;
	public BulletDecal MissileDecal;
	public AudioSourceRandomizer Sound_Explosion;
	public Gradient SkyGradient;
	public string[] NameOverrides;

	private List<MechLogic.ItemInstance> explosions = new List<MechLogic.ItemInstance>();

	public void Awake()
	{
		ExplosionPrefab.gameObject.SetActive(false);
	}

	public void OnDisable()
	{
		for (int i = 0; i < explosions.Count; i++)
		{
			var inst = explosions[i];
			Destroy(inst.Transform.gameObject);
			explosions.RemoveAt(i--);
		}
	}

	public override bool TryLoad()
	{
		SR_OrcMech.Require();
		// Loading fails until the mech has been fetched from its scene holder.
		if (Mech == null)
			return false;
		return base.TryLoad();
	}

	public override void NotifyActivation(bool active)
	{
		SR_OrcMech.Require();
		// base.NotifyActivation may reset name
		if (active && NameOverrides.Length > 0)
		{
			// Prestige counts past the list reuse the last name: with 3 overrides, prestige 5
			// reads index 2.
			int id = Mathf.Clamp(Game.Stats.PrestigeCount, 0, NameOverrides.Length - 1);
			name = NameOverrides[id];
		}
		base.NotifyActivation(active);
	}

	private void TryGetObjects()
	{
		SR_OrcMech.Require();
		SR_OrcMech scene = SR_OrcMech.GetInstance();
		if (scene != null)
		{
			Mech = scene.Mech;
			Mech.transform.SetParent(transform, false);
			Mech.Globe = this;
			Strips = scene.Strips;

			for (int i = 0; i < Strips.Length; i++)
				Strips[i].transform.SetParent(Terrain, false);
		}
	}

	public void Update()
	{
		if (Mech == null)
			TryGetObjects();

		// Compute forces on all towers
		for (int iTower = 0; iTower < Towers.Count; iTower++)
		{
			ETower tower = Towers[iTower];

			// Respond to bullet forces
			Vector3 force = Vector3.zero;
			Vector3 velocity = Vector3.zero;

			// Frequency 1 + i/10 and phase -1.9i differ per tower so the sways stay out of step.
			velocity.x += Mathf.Sin(Time.time * (iTower / 10f + 1f) - iTower * 1.9f) * 0.05f;

			// Eval explosions
			velocity += Vector3.Scale(new Vector3(0.2f, 0, 0), GetSplosionForceAt(tower.transform.position));

			// Eval other towers
			for (int iOther = 0; iOther < Towers.Count; iOther++)
			{
				var otherTower = Towers[iOther];
				if (otherTower == tower)
					continue;

				// X separation is weighted 2 and Y only 0.2, so towers mainly spread sideways.
				Vector3 diff = Vector3.Scale(tower.transform.position - otherTower.transform.position, new Vector3(2, 0.2f, 1));
				float sqdist = diff.sqrMagnitude;
				// Coincident towers are skipped so diff / dist below never divides by zero.
				if (sqdist <= 0)
					continue;

				float dist = Mathf.Sqrt(sqdist);
				// Within scaled distance 1 an extra direct push of (1 - d) × 0.5 separates
				// overlapping towers.
				if (sqdist < 1)
				{
					force += (diff.normalized) * (1 - diff.magnitude) * 0.5f;
				}

				// Positive (push apart) below distance 3, zero at 3, negative (pull together)
				// beyond: d = 1 gives 0.05, d = 5 gives about -0.0064.
				float mag = 0.1f * ((dist * 3f + 1f) / (dist * dist + 1f) - 1f) / (dist + 1f);
				velocity += diff / dist * mag;
			}

			// Caps the per-frame blend at 1 once deltaTime reaches 0.2 s.
			float div = Mathf.Clamp01(Time.deltaTime * 5);
			if (tower.Animator != null && tower.Animator.isActiveAndEnabled)
			{
				tower.Animator.SetFloat("Steer", velocity.x * 3);
			}
			// velocity.x only drives steering and turning; just its Y and Z parts move the tower
			// directly.
			tower.transform.position += force + Vector3.Scale(velocity, new Vector3(0, 1, 1)) * div;

			// Without a sphere the ground is flat, so the normal is straight up.
			Vector3 normal = SphereCollider != null ? tower.transform.position - SphereCollider.transform.position : Vector3.up;
			// Builds a frame whose up is the surface normal, so the yaw below is relative to the
			// ground.
			Quaternion surfaceFrame = Quaternion.LookRotation(Vector3.Cross(Vector3.right, normal), normal);
			// Eases yaw toward 70 degrees per unit of sideways velocity at a rate of deltaTime ×
			// 10.
			tower.transform.localRotation = surfaceFrame * Quaternion.Lerp(Quaternion.Inverse(surfaceFrame) * tower.transform.localRotation, Quaternion.AngleAxis(70 * velocity.x, Vector3.up), Time.deltaTime * 10);

			// Sideways travel comes from the X part of the tower's heading, so towers drift where
			// they face.
			tower.transform.position += Vector3.Scale(tower.transform.forward, new Vector3(1, 0, 0)) * div;

			var t = tower.transform;
			if (!tower.IsDragging)
			{
				var pos = t.localPosition;
				if (SphereCollider != null)
				{
					// Projects the tower onto the sphere's surface along the line from its centre.
					Vector3 s = GetPositionAtSurface(t.position);
					pos = t.parent.InverseTransformPoint(s);
				}
				else
				{
					pos.y = 0f;
				}
				if (ValidPlacementArea != null)
				{
					Vector3 wpos = t.parent.TransformPoint(pos);
					wpos = RestrictToArea(wpos);
					pos = t.parent.InverseTransformPoint(wpos);
				}

				// Constrain towers
				float scale = Easing.StatefulPowerIn(tower.TimeSinceDragging, Time.deltaTime, DropDuration, 2);
				// The pull toward the settled spot grows with time since the drag ended, over
				// DropDuration.
				t.localPosition = Vector3.Lerp(t.localPosition, pos, scale);

				// Move drop transition to Hitting if we've been down for a bit
				if (tower.TimeSinceDragging >= DropDuration * 0.6666667f && tower.Animator != null && tower.Animator.isActiveAndEnabled)
				{
					// Fires from 0.2 s after the drop, only while a Lift or Drop state is still
					// playing.
					var anim = tower.Animator.GetCurrentAnimatorStateInfo(0);
					if (anim.IsName("Lift") || anim.IsName("Drop"))
						tower.Animator.Play("DropHit");
				}
			}
		}

		// Remove explosions
		for (int iSplosion = 0; iSplosion < explosions.Count; iSplosion++)
		{
			var inst = explosions[iSplosion];
			float time = Time.time - inst.CreateTime;
			// Explosion objects live 1.9 s, longer than their 1.5 s push.
			if (time > 1.9f)
			{
				Destroy(inst.Transform.gameObject);
				explosions.RemoveAt(iSplosion--);
			}
		}
	}

	public void LateUpdate()
	{
		if (Mech == null)
			TryGetObjects();

		Game game = Singleton<Game>.Instance;

		// Level 13 maps to the gradient start and 20 to its end; 16.5 gives 3.5 / 7 = 0.5.
		var level = game.ComputeLevelStats(2.5f).LevelF - 13;
		SetClearColour(SkyGradient.Evaluate(Mathf.Clamp01(level / 7f)));
		if (Mech != null)
			Mech.SetLevelF(level);

		// Spin the world
		if (Terrain != null)
		{
			Terrain.localRotation *= Quaternion.AngleAxis(Time.deltaTime * TerrainScrollRate, Vector3.right);

			// Generate new strips
			float ang = SGStripGen.GetAngle(Terrain.localRotation);
			// The terrain angle is negated before being passed to each strip generator.
			RequireStrips(-ang);
		}
	}

	public Vector3 GetSplosionForceAt(Vector3 position, float range = 2)
	{
		Vector3 force = Vector3.zero;
		for (int iSplosion = 0; iSplosion < explosions.Count; iSplosion++)
		{
			var inst = explosions[iSplosion];
			Vector3 diff = position - inst.Transform.position;
			float sqdist = diff.sqrMagnitude;

			// Reach shrinks linearly from range at creation to 0 at 1.5 s: at 0.75 s, range 2
			// gives 1.
			float maxrange = range * Mathf.InverseLerp(1.5f, 0f, Time.time - inst.CreateTime);
			if (sqdist > maxrange * maxrange)
				continue;

			// Push falls off as 1 - (d/r)² away from the explosion: half the reach gives 0.75.
			force += (1 - sqdist / maxrange / maxrange) * diff.normalized;
		}

		return force;
	}

	public void CreateExplosion(Vector3 position, Quaternion rotation)
	{
		// Parenting to Terrain makes explosions spin with the world.
		var inst = UnityExt.Instantiate(ExplosionPrefab, Terrain, true, true);
		inst.transform.position = position;
		inst.transform.rotation = rotation;
		explosions.Add(new MechLogic.ItemInstance() { Transform = inst, CreateTime = Time.time });

		AudioSourceRandomizerExt.PlayOrNull(Sound_Explosion);

		// Add decal
		if (MissileDecal != null)
		{
			MissileDecal.AddItem(MissileDecal.transform.InverseTransformPoint(position));
		}

		Scene.Instance.CameraManager.Shake(0.03f, 0.2f);
	}

	public Vector3 GetPositionAtSurface(Vector3 pos, int height = 0)
	{
		pos = SphereCollider.transform.InverseTransformPoint(pos);
		// height is added to the collider radius in its local space.
		pos = pos.normalized * (SphereCollider.radius + height);
		pos = SphereCollider.transform.TransformPoint(pos);
		return pos;
	}

	public Vector3 RestrictToArea(Vector3 wpos)
	{
		if (ValidPlacementArea == null)
			return wpos;

		var lpos = ValidPlacementArea.transform.InverseTransformPoint(wpos);
		// The placement area is the unit cube from -0.5 to 0.5 in its own local space.
		lpos.x = Mathf.Clamp(lpos.x, -0.5f, 0.5f);
		lpos.y = Mathf.Clamp(lpos.y, -0.5f, 0.5f);
		lpos.z = Mathf.Clamp(lpos.z, -0.5f, 0.5f);
		return ValidPlacementArea.transform.TransformPoint(lpos);
	}

	private void RequireStrips(float ang)
	{
		for (int i = 0; i < Strips.Length; i++)
		{
			var strip = Strips[i];
			strip.RequireStrips(ang);
		}
	}
}
