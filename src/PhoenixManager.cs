/*
 * Spawns tappable flyers at random intervals on the first active path, only while the world is
 * WEarth, and keeps a list of them so they can be removed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhoenixManager : MonoBehaviour
{
	public float SpawnIntervalMin = 10, SpawnIntervalMax = 20;
	
	public Phoenix BlueBirdPrefab;
	public Phoenix PhoenixPrefab;
	public Phoenix ShipPrefab;
	public ParticleSystem PoofParticles;
	
	List<Phoenix> phoenixes = new List<Phoenix>();
	
	public Pathing[] Pathing;
	
	float nextSpawnTime;
	
	public void OnEnable()
	{
		QueueSpawn();
	}

	public void Update()
	{
		// Becomes positive once the scheduled spawn time has passed.
		float time = Time.time - nextSpawnTime;
		if(time > 0f)
		{
			Game game = Singleton<Game>.Instance;
			World world = game.World;

			Pathing path = null;
			for(int i=0; i<Pathing.Length; i++)
			{
				if(Pathing[i].isActiveAndEnabled)
				{
					path = Pathing[i];
					break;
				}
			}

			if(world is WEarth && path != null)
			{
				Stage stage = world.Stage;
				
				// There is a 1% chance of the ship once at least one prestige has happened, then
				// the technology's PhoenixChance, and otherwise the blue bird; each test draws a
				// new random value.
				Phoenix prefab = UnityEngine.Random.value < 0.01f && game.Stats.PrestigeCount > 0 ? ShipPrefab : 
								 UnityEngine.Random.value < game.Technology.State.PhoenixChance ? PhoenixPrefab :
								 BlueBirdPrefab;
				
				Phoenix phoenix = prefab.Instantiate(stage.transform, true);
				phoenix.InitialiseManager(this, path.BeginWalker());
				stage.RegisterEntity(phoenix);
				phoenixes.Add(phoenix);
			}
			
			// The next spawn is queued even when nothing spawned, so the check repeats every
			// interval.
			QueueSpawn();
		}
	}
	
	void QueueSpawn()
	{
		nextSpawnTime = Time.time + UnityEngine.Random.Range(SpawnIntervalMin, SpawnIntervalMax);
	}
	
	public void Clear()
	{
		 while(phoenixes.Count > 0)
		 {
			 Remove(phoenixes[phoenixes.Count-1]);
		 }
	}
	
	/// <summary>
	/// Deregisters the entity and drops it from the list but does not destroy it; Phoenix.Kill
	/// destroys it after calling this.
	/// </summary>
	public void Remove(Phoenix phoenix)
	{
		phoenix.Container.DeregisterEntity(phoenix);
		phoenixes.Remove(phoenix);
	}
}
