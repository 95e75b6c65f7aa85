/*
 * References bone rigidbodies and a sound; Emit moves the particle system to a position and then
 * plays it.
 */
using UnityEngine;

public class DeathBones : MonoBehaviour
{
	public Transform[] Transforms;
	public Rigidbody[] Bones;
	public ParticleSystem Particles;
	public AudioSourceRandomizer Sound_Create;

	public void Emit(Vector3 position)
	{
		Particles.transform.position = position;
		Particles.Play();
	}
}
