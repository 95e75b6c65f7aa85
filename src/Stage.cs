/*
 * Holds a playfield's entities, tracks towers and boxes in lists, and drives its box spawner and
 * schedule manager from the simulation step. Initialise must run first: it sets the world and
 * registers the serialized entity list, which fills Towers and Boxes through RegisterEntity. Tower
 * creation goes through a parameter struct that subclasses can extend, and Prestige destroys every
 * tower and clears the schedule. Serialize reads and writes stage state in one symmetric routine
 * and uses the serializer's return values to decide when to rebuild towers or slot contents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = Debug2;

public class Stage : EntityContainer, ISerializedItemNotable
{
	[NonSerialized]
	public World World;
	
	public TowerTypes TowerTypes;
	public Camera Camera;
	
	public List<Entity> Entities;
	[NonSerialized]
	public List<ETower> Towers = new List<ETower>();
	[NonSerialized]
	public List<EBox> Boxes = new List<EBox>();
	
	public ScheduleManager ScheduleManager;
	public BoxSpawner BoxSpawner;
	
	public Transform PlaneCollider;
	public SphereCollider SphereCollider;
	public Collider ValidPlacementArea;

	public InteractablesData Interactables;
	
	public AudioClip Sound_Ambient;

	public bool IsNotable
	{
		// A stage is notable only when it has a tower or a box; a stage that is not notable
		// serializes as a single marker byte.
		get { return Towers.Count > 0 || Boxes.Count > 0; }
	}

	public bool IsVisible
	{
		get { return gameObject.activeSelf && Scene.Instance.CameraManager.MainCamera.enabled && World.gameObject.activeSelf; }
	}

	[Serializable]
	public struct InteractablesData
	{
		public CageSwing[] Swingables;
	}
	
	public struct TowerCreateParameters
	{
		public TowerType TowerType;
		public Currency Currency;
		public ESlot Slot;

		public ETower Out_Tower;
		public bool Out_IsNew;
	}

	public virtual void Initialise(World world)
	{
		this.World = world;

		for (int i = 0; i < Entities.Count; i++) RegisterEntity(Entities[i]);

		if (BoxSpawner != null) BoxSpawner.Initialise(this);
		if (ScheduleManager != null) ScheduleManager.Initialise(this);
	}

	public ETower CreateTower(TowerType towerType, Currency currency, ESlot slot = null)
	{
		var createParms = new TowerCreateParameters()
		{
			TowerType = towerType,
			Currency = currency,
			Slot = slot
		};

		var outParms = CreateTower(createParms);

		return outParms.Out_Tower;
	}

	public virtual TowerCreateParameters CreateTower(TowerCreateParameters parms)
	{
		ETower entity = UnityExt.Instantiate(parms.TowerType.Prefab, Game.transform, false, true);
		entity.Type = parms.TowerType;
		entity.gameObject.SetActive(true);
		// After instantiation the tower is moved under this stage with worldPositionStays false,
		// so its local values are kept.
		entity.transform.SetParent(transform, false);

		RegisterEntity(entity);

		if (parms.Slot != null)
		{
			parms.Slot.Bind(entity, true);
		}

		// Out_IsNew carries back whatever Game.NotifyTowerBuilt reports for this tower and
		// currency.
		bool isNew = Game.NotifyTowerBuilt(entity, parms.Currency);

		parms.Out_IsNew = isNew;
		parms.Out_Tower = entity;

		return parms;
	}

	public virtual bool TryLoad()
	{
		return true;
	}

	public virtual void NotifyActivation(bool active)
	{

	}

	public override void RegisterEntity(Entity entity)
	{
		if (entity is ETower) Towers.Add((ETower)entity);
		if (entity is EBox) Boxes.Add((EBox)entity);

		base.RegisterEntity(entity);
	}

	public override void DeregisterEntity(Entity entity)
	{
		base.DeregisterEntity(entity);
		
		if (entity is EBox) Boxes.Remove((EBox)entity);
		if (entity is ETower) Towers.Remove((ETower)entity);
	}

	public override void SimUpdate(ref SimTime dt)
	{
		base.SimUpdate(ref dt);

		if (BoxSpawner != null)
		{
			BoxSpawner.SimUpdate(ref dt);
		}
		
		if (ScheduleManager != null)
		{
			ScheduleManager.SimUpdate(ref dt);
		}
	}
	
	public void SetClearColour(Color color)
	{
		Camera.backgroundColor = color;
	}

	public float EstimateIncomePerSecond()
	{
		return ScheduleManager == null ? 0f : ScheduleManager.EstimateIncomePerSecond();
	}

	public float EstimateIncomePerSecond(TowerType type)
	{
		return ScheduleManager == null ? 0f : ScheduleManager.EstimateIncomePerSecond(type);
	}

	public virtual void Prestige()
	{
		// Iterates over a copy, so the loop is unaffected if destruction removes towers from
		// Towers.
		var towers = Towers.ToArray();
		
		for (int i = 0; i < towers.Length; i++)
		{
			towers[i].Destroy();
		}
		
		if (ScheduleManager != null) ScheduleManager.Clear();
	}

	public int GetTowerCountByTId(int towerId)
	{
		int count = 0;

		for (int i = 0; i < Towers.Count; i++)
		{
			if (Towers[i].Type.TowerId == towerId) count++;
		}
		
		return count;
	}

	public void GetTowersByTId(int tid, List<ETower> towers)
	{
		for (int i = 0; i < Game.World.Stage.Towers.Count; i++)
		{
			var tower = Game.World.Stage.Towers[i];

			// A tid of -1 matches every tower.
			if (tid == -1 || tower.Type.TowerId == tid) towers.Add(tower);
		}
	}

	public virtual bool HasTowerSpace()
	{
		return Towers.Count < 16;
	}
	
	[ContextMenu("Pull Entities")]
	public void PullEntities()
	{
		Entities.Clear();

		var entities = GetComponentsInChildren<Entity>();

		for (int i = 0; i < entities.Length; i++)
		{
			var entity = entities[i];

			if (entity.GetComponentInParent<DisableOnAwake>() != null) continue;
			
			Entities.Add(entity);
		}
	}
	
	public static void Serialize(Serializer serializer, Stage stage)
	{
		bool notable = stage != null && stage.IsNotable;

		var sslot = stage as SSlotted;
		
		// Header byte: the slot count for a notable slotted stage, 0 for a notable stage without
		// slots, and 0xff (-1 cast to byte) when the stage is null or not notable.
		byte slotCount = (byte)(notable ? sslot != null ? sslot.Slots.Count : 0 : -1);
		
		serializer.Serialize(ref slotCount);

		if (slotCount == 0)
		{
			// Layout without slots: a tower count, then a type id and a position for each tower.
			// When the count's Serialize call returns true, the existing towers are cleared before
			// rebuilding.
			int towerCount = (byte)(stage != null ? stage.Towers.Count : 0);
		
			if (serializer.Serialize(ref towerCount))
			{
				if (stage != null) stage.ClearTowers();
			}

			for (int i = 0; i < towerCount; i++)
			{
				var tower = stage != null && i < stage.Towers.Count ? stage.Towers[i] : null;
				byte towerId = (byte)(tower == null ? -1 : stage.TowerTypes.GetId_Local(tower.Type));

				if (serializer.Serialize(ref towerId) && stage != null)
				{
					var towerType = stage.TowerTypes.Towers[towerId];

					tower = stage.CreateTower(towerType, Currency.Deserialize);
				}

				Vector3 towerPosition = tower == null ? Vector3.zero : tower.transform.localPosition;
				// Positions are stored offset by 32 on each axis, so a local position of (-5, 0,
				// 3) is written as (27, 32, 35), and the offset is removed after reading.
				Vector3 towerOffset = new Vector3(32f, 32f, 32f);
				Vector3 realPosition = towerPosition + towerOffset;

				if (serializer.SerializeLQ(ref realPosition) && tower != null)
				{
					realPosition -= towerOffset;

					tower.transform.localPosition = realPosition;
				}
			}
		}
		
		// The 0xff marker carries no further data; a reading pass just clears any towers.
		if (slotCount == 0xff)
		{
			if (serializer.IsReading && stage != null)
			{
				stage.ClearTowers();
			}

			return;
		}

		for (int i = 0; i < slotCount; i++)
		{
			var slot = sslot != null ? sslot.Slots[i] : null;
			var content = slot == null ? null : slot.BoundItem;
			
			// Slot content code: 0 for empty, 1 for a box, and the tower type's local id plus 2
			// for a tower, so local id 3 is stored as 5.
			byte contentId = 0;

			if (content != null)
			{
				if (content is EBox) contentId = 1;
				if (content is ETower) contentId = (byte)(stage.TowerTypes.GetId_Local(((ETower) content).Type) + 2);
			}

			byte lastId = contentId;

			// Content is rebuilt only when Serialize returns true and the code differs from the
			// slot's current content, so matching slots are left untouched.
			if (serializer.Serialize(ref contentId) && lastId != contentId)
			{
				if (stage != null)
				{
					if (content != null)
					{
						slot.Bind(null, false);
						content.Destroy();
					}
				
					if (contentId == 1)
					{
						stage.BoxSpawner.CreateBox(slot);
					}

					if (contentId >= 2)
					{
						stage.CreateTower(stage.TowerTypes.Towers[contentId - 2], Currency.Deserialize, slot);
					}
				}
			}
		}
	}

	private void ClearTowers()
	{
		// Iterates backwards, so removals from Towers during destruction would not skip entries.
		for (int i = Towers.Count - 1; i >= 0; i--)
		{
			var tower = Towers[i];
			if (tower != null) tower.Destroy();
		}
	}
}
