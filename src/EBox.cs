/*
 * A tappable crate that, when tapped, places a random tower in its slot, plays an open animation,
 * lifts the tower and drops it back, then returns itself to its spawner pool 0.7 seconds after
 * opening. Update drives the shadow fade, the swap between static and animated meshes, and the
 * tower height. Destroy resets the open state for pooled reuse, so InitialiseOwnership must run
 * before the first Destroy, because Destroy hands the box back through spawnOwner.
 */
using UnityEngine;

public class EBox : Entity
{
	public SpriteRenderer Shadow;
	public MeshRenderer StaticMesh;
	public Animator DynamicMesh;

	private ETower tower;
	private BoxSpawner spawnOwner;

	public AudioSourceRandomizer Sound_Open;
	public Material DoorMaterial;

	/// <summary>
	/// float.MaxValue marks the box as unopened; TimeSinceOpen is then hugely negative, so no
	/// open-timed branch fires.
	/// </summary>
	private float openTime = float.MaxValue;
	[System.NonSerialized] 
	private int dynState = -1;

	public EBox()
	{
		// The Container is still null here, so this only sets the flag; registration happens in
		// Initialise.
		EnableTapInteract();
	}
	
	public float TimeSinceOpen
	{
		get { return Time.time - openTime; }
	}
	
	public bool IsOpened
	{
		get { return openTime < float.MaxValue; }
	}

	public override void Initialise(EntityContainer container)
	{
		base.Initialise(container);
		// Running Update at once sets the shadow and mesh state before the first frame renders.
		Update();
	}
	
	public void InitialiseOwnership(BoxSpawner spawner)
	{
		spawnOwner = spawner;
	}

	private void OnDisable()
	{
		if (tower != null)
		{
			tower.transform.localPosition = Vector3.zero;
		}
	}

	public void Update()
	{
		// 0.7 s is the end of the tower motion: 0.4 s up plus 0.3 s down.
		if (TimeSinceOpen >= 0.7f)
		{
			Destroy();
			return;
		}
		// The alpha fades in 0.2–0.6 s after spawn and out 0.2–0.6 s after opening. For example,
		// 0.4 s after spawn on an unopened box it is 0.3 × 0.5 × 1 = 0.15.
		Shadow.color = Shadow.color.SetA(0.3f * Mathf.InverseLerp(0.2f, 0.6f, TimeSinceSpawn) * Mathf.InverseLerp(0.6f, 0.2f, TimeSinceOpen));
		
		// The animated mesh is shown while the box is opened or in its first ~0.667 s after spawn;
		// otherwise the static mesh is shown.
		bool isMoving = TimeSinceOpen >= 0 || TimeSinceSpawn < 0.6666667f; 
		// -1 forces setup on the first pass; after that, objects are toggled only when the state
		// flips.
		if (dynState == -1 || (dynState != (isMoving?1:0)))
		{
			StaticMesh.gameObject.SetActive(!isMoving);
			DynamicMesh.gameObject.SetActive(isMoving);
			dynState = isMoving?(1):(0);
			
			// Apply slot color
			if (isMoving)
			{
				// This is a hard cast, so the Container must be an SSlotted.
				var seq = (SSlotted) Container;
				var slot = seq.GetSlotForEntity(this);
				if (slot != null)
					DoorMaterial.color = slot.TintColor;
			}
		}

		if (tower != null)
		{
			// Once the player drags the tower, the box stops moving it.
			if (tower.IsDragging)
			{
				tower = null;
			}
		}

		if (tower != null)
		{
			// The height eases from 0 up to 1 over 0.4 s, then back to 0 by 0.7 s.
			tower.transform.localPosition = Vector3.up * (TimeSinceOpen < 0.4f ? Easing.PowerOut(0.0f, 1.0f, 2, Mathf.InverseLerp(0, 0.4f, TimeSinceOpen)) : Easing.PowerIn(1.0f, 0.0f, 3, Mathf.InverseLerp(0.4f, 0.7f, TimeSinceOpen)));
		}
	}

	public void Destroy()
	{
		if (enabled)
			Deregister();
		gameObject.SetActive(false);
		tower = null;
		// Resetting openTime makes a reused pooled instance read as unopened.
		openTime = float.MaxValue;
		spawnOwner.ReturnInstance(this);
	}

	public override RaycastHit? Raycast(Ray mray, float maxDst)
	{
		// Opened or disabled boxes return no hit, so HitTest passes over them.
		if (IsOpened || !enabled)
			return null;
		return base.Raycast(mray, maxDst);
	}

	public override bool NotifyTapped(Ray ray)
	{
		if (IsOpened)
			return false;
		
		Singleton<Scene>.Instance.TimeQuality.Require(Scene.TQ_BoxOpen, 0f);
		
		if (isActiveAndEnabled)
			Sound_Open.PlayOrNull();

		var stage = Container as Stage;
		var slot = stage?.TryGetSlotForEntity(this);
		// The integer Random.Range excludes its upper bound, so the level runs from 0 to
		// BoxTowerLevel inclusive. For example, BoxTowerLevel 2 gives 0, 1 or 2.
		var type = stage?.Game.GetTowerType(Random.Range(0, Game.Technology.State.BoxTowerLevel + 1));
		if (slot == null || type == null)
		{
			Destroy();
			return false;
		}
		
		// Create a tower
		tower = stage.CreateTower(type, Currency.Free);
		if (tower == null)
		{
			// No valid tower, delete instead
			Destroy();
			return false;
		}
		
		tower.transform.position = transform.position;
		tower.transform.rotation = transform.rotation;
		// Snapping binds the tower at the slot origin, with no zoom-in.
		slot.Bind(tower, true);
		
		Game.NotifyCrateOpened(this);

		// Setting openTime starts the 0.7 s countdown to Destroy.
		openTime = Time.time;
		if (DynamicMesh != null)
		{
			bool wasActive = DynamicMesh.gameObject.activeSelf;
			DynamicMesh.gameObject.SetActive(true);
			// Stepping the animator by a tiny amount after activation lets it evaluate before
			// playing. The code crossfades if the mesh was already visible, and otherwise plays
			// from the start.
			DynamicMesh.Update(float.Epsilon);
			
			// Play animation
			if (wasActive)
				DynamicMesh.CrossFade("Open", 0.1f);
			else
				DynamicMesh.Play("Open");
		}
		return base.NotifyTapped(ray);
	}
}
