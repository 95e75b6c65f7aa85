/*
 * Spawns crates onto random free stage slots on a timer advanced by simulation ticks, sometimes
 * two at once. Crate instances are recycled through a pool: CreateBox takes from it and
 * ReturnInstance refills it. Initialise must set the stage before any spawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoxSpawner : MonoBehaviour
{
	[NonSerialized] public Stage Stage;
    public EBox BoxPrefab;
    public AudioSourceRandomizer Sound_Spawn;
    
    public Game Game	{ get { return Singleton<Game>.Instance; } }
    public float TimeSinceSpawn { get { return timeSinceSpawn; } }
    public float Interval { get { return Game != null ? Game.Technology.State.BoxInterval : 1.0f; } }

    float timeSinceSpawn;
    public int	SpawnCountRand;
    
    List<EBox> spawnPool = new List<EBox>();

    public void Initialise(Stage stage)
    {
        Stage = stage;
    }

    public void SimUpdate(ref SimTime dt)
    {
        var spawnInterval = Interval;
        
        // A non-positive interval parks the timer at -1. When the interval becomes positive again
        // and no offer is active, the timer restarts one second short of the interval, so the next
        // crate comes about a second later.
        if (spawnInterval <= 0)
            timeSinceSpawn = -1;
        else if (timeSinceSpawn < 0 && Game.WorldUI.TAB_Offers.Manager.Active == null)
            timeSinceSpawn = spawnInterval - 1;

        if (timeSinceSpawn >= 0)
            timeSinceSpawn += (float)(double)dt;

        if (spawnInterval > 0 && timeSinceSpawn > spawnInterval && enabled)
        {
            var count = UnityEngine.Random.value < Game.Technology.State.DoubleCrateChance ? 2 : 1;
            
            var spawnedBox = false;
            for (var i=0;i<count;i++)
			{
                var box = CreateBox();
				if (box == null) 
					break;
                if (dt.IsIdle)
                    box.SetSpawnInPast();
                spawnedBox = true;
            }

			// The timer resets only if a crate was placed. With no free slot it stays past the
			// interval and retries every tick.
			if (spawnedBox)
			{
                if (!Game.IsLoading && isActiveAndEnabled)
                    Sound_Spawn.PlayOrNull();

                timeSinceSpawn = 0;
                SpawnCountRand ++;
            }
        }
    }

    public EBox CreateBox(ESlot slot = null)
    {
        if (BoxPrefab == null)
            return null;

        if (slot == null)
            slot = Stage.TryGetSlotRandomAvailable();
        
        if (slot == null)
            return null;

        EBox box = null;

        // Pooled entries may be destroyed objects that compare equal to null; these are skipped
        // until a live one is found or a new box is instantiated.
        while (box == null)
        {
            if (spawnPool.Count > 0)
            {
                box = spawnPool[spawnPool.Count - 1];
                spawnPool.RemoveAt(spawnPool.Count - 1);
                if (box != null) box.gameObject.SetActive(true);
            }
            else
            {
                box = BoxPrefab.Instantiate(transform);
                box.InitialiseOwnership(this);
            }
        }
        
        Stage.RegisterEntity(box);
        slot.Bind(box);

        return box;
    }

    /// <summary>
    /// Only stores the box; CreateBox reactivates it on reuse.
    /// </summary>
    public void ReturnInstance(EBox box)
    {
        spawnPool.Add(box);
    }
}
