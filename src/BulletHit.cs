/*
 * Turns collisions of the particle system on the same GameObject into impact effects, emitting
 * five hit particles and adding a decal at each collision point when those are assigned.
 */
using UnityEngine;

public class BulletHit : MonoBehaviour {
	private ParticleCollisionEvent[] collisionEvents;
	private ParticleSystem particles;

	public ParticleSystem HitParticles;
	public BulletDecal Decals;

	public void Awake() {
		particles = GetComponent<ParticleSystem>();
	}

	public void OnParticleCollision(GameObject other) {
		int safeLength = particles.GetSafeCollisionEventSize();
		// The buffer only grows, to the size the particle system reports it needs.
		if (collisionEvents == null || collisionEvents.Length < safeLength) {
			collisionEvents = new ParticleCollisionEvent[safeLength];
		}

		int numCollisionEvents = particles.GetCollisionEvents(other, collisionEvents);

		for (int i = 0; i < numCollisionEvents; i++) {
			var hit = collisionEvents[i].intersection;
			if (HitParticles != null) {
				HitParticles.transform.position = hit;
				HitParticles.Emit(5);
			}
			if (Decals != null) {
				Decals.AddItem(hit);
			}
		}
	}
}
