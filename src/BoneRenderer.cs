/*
 * Spawns short-lived physics copies of bones, either one at a time through CloneBone or a whole
 * set when an enemy dies, then lowers them out of view and recycles them. Both entry points do
 * nothing while the scheduler is missing or reports the view as hidden. Each copy comes from a
 * per-name pool, gets an impulse and is queued in boneSpawns with a fall time. After that time
 * Update stops its simulation, sinks it and returns it to the pool, while OnDisable returns every
 * queued copy at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoneRenderer : MonoBehaviour {
	/// <summary>
	/// Set through Initialise; while it is null GetIsVisible is false, so no bones are spawned.
	/// </summary>
	[NonSerialized]
	public SchedDamageBased Scheduler;

	private List<BoneSpawn> boneSpawns = new List<BoneSpawn>();
	/// <summary>
	/// Inactive copies keyed by GameObject name; new copies are renamed to the prefab name so
	/// ReturnInstance files them under the key they are taken from.
	/// </summary>
	private Dictionary<string, List<Rigidbody>> instancePool = new Dictionary<string, List<Rigidbody>>();

	public void Initialise(SchedDamageBased scheduler) {
		Scheduler = scheduler;
	}

	private bool GetIsVisible() {
		return Scheduler != null && Scheduler.IsVisible;
	}

	public void CloneBone(Transform prefab, Vector3 force) {
		if (!GetIsVisible()) { return; }

		var instance = RequireInstance(prefab);
		instance.transform.position = prefab.position;
		instance.transform.rotation = prefab.rotation;
		// Pooled copies keep their old transform, so position, rotation and scale are reset on
		// every reuse.
		instance.transform.localScale = prefab.lossyScale * .8f;

		// Adding Vector3.up to the random term biases the kick upward; this bone starts falling
		// after 0.5 s.
		RegisterSpawn(instance, force + (UnityEngine.Random.insideUnitSphere + Vector3.up) * 1, .5f);
	}

	public void NotifyDeath(Enemy enemy, Vector3 force) {
		if (GetIsVisible()) {
			var deathBones = enemy.Bones;
			if (gameObject.activeInHierarchy && deathBones != null) {
				deathBones.Emit(enemy.transform.position);
				deathBones.Sound_Create.PlayOrNull();
				for (int i = 0; i < deathBones.Bones.Length; i++) {
					var prefab = deathBones.Bones[i];
					var source = deathBones.Transforms[i];

					var prefabTransform = prefab.transform;
					var instance = RequireInstance(prefab);
					instance.transform.position = source.TransformPoint(prefabTransform.localPosition);
					instance.transform.rotation = source.rotation * prefabTransform.localRotation;
					var scale = Vector3.Scale(source.lossyScale, prefabTransform.localScale);
					// Absolute values keep a mirrored source with negative lossy scale from giving
					// the copy a negative local scale.
					instance.transform.localScale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));

					// Fall times are staggered by bone index: bone 0 falls after 0.5 s, bone 3
					// after 0.8 s.
					RegisterSpawn(instance, force + (UnityEngine.Random.insideUnitSphere + Vector3.up) * 3, .5f + .1f * i);
				}
			}
			// When bones are shown the enemy object lingers 0.1 s; when hidden it is destroyed at
			// once.
			Destroy(enemy.gameObject, .1f);
		} else {
			Destroy(enemy.gameObject);
		}
	}

	private void RegisterSpawn(Rigidbody instance, Vector3 force, float fallDelay = 0) {
		var boneSpawn = new BoneSpawn() {
			Rigidbody = instance,
			FallTime = Time.time + fallDelay,
		};
		boneSpawn.Rigidbody.AddForceAtPosition(force, boneSpawn.Rigidbody.transform.position, ForceMode.Impulse);
		boneSpawns.Add(boneSpawn);
	}

	public void Update() {
		// The sink time shortens as more bones are queued: 1.7 s with none, 1.2 s with 5, 0.8 s
		// with 45.
		float sleepAdd = .7f + 5f / (boneSpawns.Count + 5);
		for (int i = 0; i < boneSpawns.Count; i++) {
			var boneSpawn = boneSpawns[i];

			float fallTime = boneSpawn.FallTime;
			if (Time.time > fallTime) {
				boneSpawn.Rigidbody.isKinematic = true;
				var t = boneSpawn.Rigidbody.transform;
				var pos = t.position;
				pos.y = Mathf.Lerp(pos.y, -.3f, Easing.StatefulPowerIn(Time.time - fallTime, Time.deltaTime, sleepAdd, 3f));
				t.position = pos;
				
			} else if (boneSpawn.Rigidbody.IsSleeping()) {
				// A bone that comes to rest before its fall time is frozen so physics stops
				// updating it.
				boneSpawn.Rigidbody.isKinematic = true;
			}

			// Free spawn
			if (Time.time > boneSpawn.FallTime + sleepAdd) {
				// Made non-kinematic again so the rigidbody simulates when the pool hands it out.
				boneSpawn.Rigidbody.isKinematic = false;
				ReturnInstance(boneSpawn.Rigidbody);
				// Decrementing i keeps the loop on the element that shifted into the removed slot.
				boneSpawns.RemoveAt(i--);
			}
		}
	}

	public void OnDisable() {
		for (int i = 0; i < boneSpawns.Count; i++) {
			var boneSpawn = boneSpawns[i];
			boneSpawn.Rigidbody.isKinematic = false;
			ReturnInstance(boneSpawn.Rigidbody);
			boneSpawns.RemoveAt(i--);
		}
	}

	/// <summary>
	/// Takes the last copy in that name's list and reactivates it; returns null when there is no
	/// list or it is empty.
	/// </summary>
	private Rigidbody TryGetPooled(string name) {
		if (instancePool.TryGetValue(name, out var pool)) {
			if (pool.Count > 0) {
				var obj = pool[pool.Count - 1];
				pool.RemoveAt(pool.Count - 1);
				obj.gameObject.SetActive(true);
				return obj;
			}
		}
		return null;
	}

	private Rigidbody RequireInstance(Transform prefab) {
		var pooled = TryGetPooled(prefab.name);
		if (pooled != null) { return pooled; }

		// A fresh copy of a Transform prefab needs a Rigidbody added; copies taken from the pool
		// already carry one.
		var instance = UnityExt.Instantiate(prefab, transform, true, true);
		instance.name = prefab.name;
		var collider = instance.GetComponent<Collider>();
		collider.enabled = true; // Force awake
		return instance.gameObject.AddComponent<Rigidbody>();
	}
	private Rigidbody RequireInstance(Rigidbody prefab) {
		var pooled = TryGetPooled(prefab.name);
		if (pooled != null) { return pooled; }

		var instance = UnityExt.Instantiate(prefab, transform, true, true);
		instance.name = prefab.name;
		return instance;
	}

	private void ReturnInstance(Rigidbody rigidbody) {
		if (!instancePool.TryGetValue(rigidbody.name, out var pool)) {
			instancePool.Add(rigidbody.name, pool = new List<Rigidbody>());
		}
		pool.Add(rigidbody);
		rigidbody.gameObject.SetActive(false);
	}

	public class BoneSpawn {
		public Rigidbody Rigidbody;
		public float FallTime;
	}
}
