/*
 * Entities join an EntityContainer through Initialise. Based on their flags, they enter the
 * container's sim-update list and tap-interactable list, and Uninitialise removes them.
 * SetSimUpdate and SetTapInteract re-register only when a flag changes while a Container is set.
 * The container forwards SimUpdate to each updatable, and HitTest returns the nearest tapped
 * interactable.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entity : MonoBehaviour
{
	[System.NonSerialized] public EntityContainer Container;
	public Collider[] TapColliders;
	/// <summary>
	/// -1000 reads as spawned long ago, so spawn-timed effects are already finished.
	/// </summary>
	[System.NonSerialized] private float spawnTime = -1000;
	
	public Game Game => Singleton<Game>.Instance;
	public double dtime => Container.dtime;
	public float time => Container.time;
	public float TimeSinceSpawn => Time.time - spawnTime;
	
	/// <summary>
	/// The sign is the on/off switch. A negative value keeps the interval while sim updates are
	/// disabled.
	/// </summary>
	public bool RequiresSimUpdate => MaxSimUpdateDelay > 0;
	public float MaxSimUpdateDelay { get; private set; }
	 
	public bool IsTapInteractable { get; private set; }

	public virtual void Initialise(EntityContainer container)
	{
		Container = container;
		enabled = true;
		// Entities spawned during loading are placed in the past.
		spawnTime = Game.IsLoading ? -1000 : Time.time;

		if (RequiresSimUpdate)
			Container.RegisterUpdatable(this, true);
		if (IsTapInteractable)
			Container.RegisterTapInteractable(this, true);
	}

	public virtual void Uninitialise()
	{
		// The enabled guard stops a second call from removing list entries again.
		if (!enabled)
			return;
		
		enabled = false;
		
		if (RequiresSimUpdate)
			Container.RegisterUpdatable(this, false);
		if (IsTapInteractable)
			Container.RegisterTapInteractable(this, false);
	}

	public void SetSpawnInPast()
	{
		spawnTime = -1000;
	}

	public void Deregister()
	{
		// Only enabled entities inside a container are deregistered, which ends in Uninitialise.
		if (enabled && Container != null)
			Container.DeregisterEntity(this);
	}
	
	public void Destroy()
	{
		if (enabled)
			Deregister();
		Object.Destroy(gameObject);
	}

	public void DisableSimUpdate()
	{
		// Disable keeps the magnitude and flips the sign. Enable restores at least 0.5, so -2
		// becomes 2 and 0 becomes 0.5.
		SetSimUpdate(-Mathf.Abs(MaxSimUpdateDelay));
	}
	
	public void EnableSimUpdate()
	{
		SetSimUpdate(Mathf.Max(0.5f, Mathf.Abs(MaxSimUpdateDelay)));
	}

	public void SetSimUpdate(float interval)
	{
		bool before = RequiresSimUpdate;
		MaxSimUpdateDelay = interval;
		bool after = RequiresSimUpdate;

		// The list is updated only on an actual change, so repeated calls don't add duplicates.
		if (Container != null && before != after)
			Container.RegisterUpdatable(this, after);
	}

	public void DisableTapInteract()
	{
		SetTapInteract(false);
	}

	public void EnableTapInteract()
	{
		SetTapInteract(true);
	}

	public void SetTapInteract(bool interactive)
	{
		// Same-state calls return early, keeping the interactables list free of repeats.
		if (IsTapInteractable == interactive)
			return;

		IsTapInteractable = interactive;

		if (Container != null)
			Container.RegisterTapInteractable(this, interactive);
	}

	public virtual void SimUpdate(ref SimTime dt) {}
	
	public virtual RaycastHit? Raycast(Ray mray, float maxDst)
	{
		// The first collider hit within range is returned, not necessarily the nearest of this
		// entity's colliders.
		for (int i=0; i<TapColliders.Length; i++)
		{
			if (TapColliders[i].Raycast(mray, out var hit, maxDst))
			{
				if (hit.distance < maxDst)
					return hit;
			}
		}
		
		return null;
	}

	public virtual bool NotifyTapped(Ray ray) { return false; }
	public virtual void NotifyDragging(bool dragging = true) {}

	[ContextMenu("Pull Colliders")]
	public void PullColliders()
	{
		TapColliders = GetComponentsInChildren<Collider>();
	}
}

public class EntityContainer : MonoBehaviour
{
	private float activationTime;
	
	private List<Entity> updatables = new List<Entity>();
	private List<Entity> interactables = new List<Entity>();
	
	public Game Game => Singleton<Game>.Instance;
	public double dtime => Game.dtime;
	public float time => Game.time;
	public float TimeSinceActivation => Time.time - activationTime;

	public void OnEnable()
	{
		activationTime = Time.time;
	}

	public virtual void SimUpdate(ref SimTime dt)
	{
		// The count is re-read on each pass of the loop.
		for (int i=0; i<updatables.Count; i++)
			updatables[i].SimUpdate(ref dt);
	}

	public virtual void RegisterEntity(Entity entity)
	{
		entity.Initialise(this);
	}
	
	public virtual void DeregisterEntity(Entity entity)
	{
		entity.Uninitialise();
	}

	public void RegisterUpdatable(Entity entity, bool reqUpdate)
	{
		// Add does not check for duplicates. Remove drops the first match only.
		if (reqUpdate)
			updatables.Add(entity);
		else
			updatables.Remove(entity);
	}

	public void RegisterTapInteractable(Entity entity, bool reqInteract)
	{
		if (reqInteract) 
			interactables.Add(entity);
		else
			interactables.Remove(entity);
	}

	public Entity HitTest(Ray mray)
	{
		float dist = float.MaxValue;
		Entity entity = null;

		for (int i=0; i<interactables.Count; i++)
		{
			Entity ent = interactables[i];
			// Passing the best distance so far means only strictly closer hits replace it. Ties
			// keep the earlier entity, and a miss everywhere returns null.
			if (ent.Raycast(mray, dist) is RaycastHit hit)
			{
				dist = hit.distance;
				entity = ent;
			}
		}

		return entity;
	}
}
