/*
 * A stage whose towers and boxes sit in slots registered as entities, with a camera that pulls
 * back on narrow screens. Slots are collected in RegisterEntity, and tower space, random slot
 * choice, prestige clearing and worthless-slot selection all read that list. ArrangeCamera runs
 * every frame. It records the camera's distance along its forward axis as a baseline, and restores
 * the old camera's baseline when the camera changes.
 */
using System;
using UnityEngine;
using Debug = Debug2;
using System.Collections.Generic;

public class SSlotted : Stage
{
	[NonSerialized]
	public List<ESlot> Slots = new List<ESlot>();
	
	public ParticleSystem TowerDropPuff;
	public AudioSourceRandomizer Sound_TowerDrop;

	public int UnopenedBoxCount
	{
		get
		{
			int result = 0;
			
			for (int i = 0; i < Boxes.Count; i++)
			{
				if (Boxes[i].IsOpened) continue;
				
				result++;
			}
			
			return result;
		}
	}
	
	private float minCamDistance;
	private Camera minDstCam;
	
	public override void Initialise(World world)
	{
		base.Initialise(world);
	}

	public void ArrangeCamera()
	{
		if (Camera != minDstCam)
		{
			if (minDstCam != null)
			{
				var t = minDstCam.transform;

				t.position += t.forward * (minCamDistance - Vector3.Dot(t.position, t.forward));
			}

			minDstCam = Camera;

			if (minDstCam != null)
			{
				var t = Camera.transform;

				minCamDistance = Vector3.Dot(t.position, t.forward);
			}
		}
		
		var cameraMan = Scene.Instance.CameraManager;
		var mainCamera = cameraMan.MainCamera;

		float aspect = mainCamera.aspect;
		
		var t0 = Camera.transform;
		var cameraDirection = t0.forward;
		var cameraPosition = t0.position;

		float cameraZ = Vector3.Dot(cameraPosition, cameraDirection);

		// With aspect 0.5, 0.642857143/0.5 is about 1.29, so the camera sits 1.29 times its
		// baseline distance; at aspects of 0.642857143 or wider the baseline is kept.
		float targetZ = minCamDistance * Mathf.Max(1f, 0.642857143f / aspect);

		if (targetZ != cameraZ)
		{
			t0.position += cameraDirection * (targetZ - cameraZ);
		}
	}

	public void Update()
	{
		ArrangeCamera();
	}

	public override TowerCreateParameters CreateTower(TowerCreateParameters parms)
	{
		parms = base.CreateTower(parms);

		return parms;
	}

	public override void RegisterEntity(Entity entity)
	{
		if (entity is ESlot) Slots.Add((ESlot)entity);
		
		base.RegisterEntity(entity);
	}

	public override bool HasTowerSpace()
	{
		return Towers.Count < Slots.Count;
	}

	public ESlot GetSlotRandomAvailable(int id = -1)
	{
		int count = 0;
		ESlot result = null;

		for (int i = 0; i < Slots.Count; i++)
		{
			var slot = Slots[i];

			if (!slot.Available) continue;
			if (id == 0) return slot;

			id--;
			count++;

			// Reservoir sampling: the k-th available slot replaces the choice with probability
			// 1/k, giving each an equal chance. A non-negative id instead returns the id-th
			// available slot when that many exist.
			if (UnityEngine.Random.value < 1f / count)
			{
				result = slot;
			}
		}

		return result;
	}

	public ESlot GetSlotForEntity(Entity entity)
	{
		for (int i = 0; i < Slots.Count; i++)
		{
			if (Slots[i].BoundItem == entity) return Slots[i];
		}

		return null;
	}

	public override void Prestige()
	{
		for (int i = 0; i < Slots.Count; i++)
		{
			var slot = Slots[i];
			if (slot.BoundItem == null) continue;

			var item = slot.BoundItem;
			
			slot.Bind(null, false);
			item.Destroy();
		}

		base.Prestige();
	}

	public void NotifyTowerSlam(ESlot slot)
	{
		if (TowerDropPuff != null)
		{
			TowerDropPuff.transform.position = slot.Pivot.position;
			TowerDropPuff.Play();
		}
		
		AudioSourceRandomizerExt.PlayOrNull(Sound_TowerDrop);
	}

	public ESlot GetWorthlessSlot()
	{
		ESlot result = null;
		float best = 1000f;

		for (int i = 0; i < Slots.Count; i++)
		{
			var slot = Slots[i];
			var item = slot.BoundItem;

			// Boxes rank 0, towers rank by their tower id and empty slots rank 1000, so the
			// lowest-ranked slot wins and ties keep the earlier slot.
			int id = item is EBox ? 0 : item is ETower ? ((ETower)item).Type.TowerId : 1000;
			
			if (id < best)
			{
				best = id;
				result = slot;
			}
		}
		
		return result;
	}
}
