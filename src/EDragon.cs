/*
 * A dragon that follows a pathing walker created before base registration. Update copies the
 * walker pose to the transform, advances it once 2.5 s have passed since hatching, and toggles a
 * flap flag at random.
 */
using UnityEngine;

public class EDragon : Entity
{
	public Pathing.Walker Walker;
	public Pathing Pathing;
	public Animator Animator;
	
	private float hatchTime = -1;
	
	public float TimeSinceHatch => Time.time - hatchTime;

	public override void Initialise(EntityContainer container)
	{
		Walker = Pathing.BeginWalker();
		base.Initialise(container);
	}

	public void Update()
	{
		Walker.PushToTransform(transform, 2.0f);
		
		if (TimeSinceHatch > 2.5f)
			Walker.MoveForward(Time.deltaTime * 1.5f);

		// The chance per frame equals deltaTime, giving about one toggle per second on average.
		if (Random.value < Time.deltaTime)
		{
			Animator.SetBool("Flap", !Animator.GetBool("Flap"));
		}
	}
	
	public void NotifyHatch()
	{
		// Only the first hatch call takes effect.
		if (hatchTime >= 0)
			return;
		hatchTime = Time.time;
		Animator.Play("Hatch");
	}
}
