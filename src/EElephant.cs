/*
 * A pooled enemy whose child enemy objects are each shown with a 60% chance on every spawn, so
 * each spawn varies.
 */
using System.Collections.Generic;
using UnityEngine;

public class EElephant : Enemy, IPrefabPooled<EElephant>
{
    public BoxCollider		EnemyArea;
    public GameObject[]		Enemies;

    public void NotifySpawn()
    {
        for (var i=0;i<Enemies.Length;i++)
        {
            Enemies[i].SetActive(Random.value < 0.6f);
        }
    }

    public EElephant	PrefabParent		{ get; set; }
    public List<EElephant> Pool	{ get; set; }
}
