/*
 * A slot holding one bound entity, parented under Pivot. Bind either snaps the item into place or
 * marks it for a zoom-in. LateUpdate then eases the item down and upright over 0.5 s, shakes the
 * camera and notifies the SSlotted container. A squash-and-stretch scale-in plays when the slot
 * activates after its container.
 */
using UnityEngine;

public class ESlot : Entity
{
	[System.Serializable]
	public struct SlotStats
	{
		public float Damage;
		public int Kills;
	}
	
	public Entity BoundItem;
	public float boundTime;
	public Transform Model;
	public Transform Pivot;
	public bool RandomizeModel90;
	private float activationTime;
	public SlotStats Stats;
	private bool requireZoom;
	/// <summary>
	/// EBox copies this colour onto its door material.
	/// </summary>
	public Color TintColor = Color.white;
	
	public float TimeSinceActivation => Time.time - activationTime;
	public bool Unlocked => gameObject.activeSelf;
	public bool Available => BoundItem == null && Unlocked;
	public float TimeSinceBound => Time.time - boundTime;

	public void Bind(Entity other, bool snap = false)
	{
		BoundItem = other;
		boundTime = Time.time;
		
		if (other != null)
		{
			// Keeping the world position makes the zoom start from where the item already was.
			other.transform.SetParent(Pivot, true);
			if (snap)
			{
				other.transform.localScale = Vector3.one;
				other.transform.localPosition = Vector3.zero;
				other.transform.localRotation = Quaternion.identity;
			}
		}

		requireZoom = !snap;
	}

	public void Awake()
	{
		if (RandomizeModel90)
		{
			RandomizeRotation();
		}
	}
	
	[ContextMenu("Randomize rotation")]
	public void RandomizeRotation()
	{
		// The quarter turn comes from the sibling index: index 5 gives 5 % 4 = 1, so 90°. The turn
		// is applied on top of the current rotation, so each call adds another.
		Model.transform.localRotation = Quaternion.AngleAxis(90 * (transform.GetSiblingIndex() % 4), Vector3.up) * Model.transform.localRotation;
	}

	public void OnEnable()
	{
		if (BoundItem != null)
		{
			BoundItem.transform.localPosition = Vector3.zero;
		}
		
		// If the item was bound this very frame, activationTime is pushed into the past, so the
		// scale-in is skipped.
		bool active = Time.time > boundTime;
		activationTime = active ? Time.time : -1;
		// A slot activated later than its container gets its scale set at once, before rendering.
		if (Container != null && TimeSinceActivation < (Container.TimeSinceActivation))
		{
			LateUpdate();
		}
	}
	
	public void LateUpdate()
	{
		if (requireZoom && BoundItem != null && BoundItem.transform.parent == Pivot)
		{
			// The stateful easings give per-frame lerp factors, so the item converges toward its
			// target without storing a start pose.
			float zoom = Easing.StatefulPowerIn(TimeSinceBound, Time.deltaTime, 0.5f, 4);
			float slide = Easing.StatefulPowerOut(TimeSinceBound, Time.deltaTime, 0.4f, 4);
			float turn = Easing.StatefulPowerOut(TimeSinceBound, Time.deltaTime, 0.5f, 3);
			
			Vector3 pos = BoundItem.transform.localPosition;
			if (pos.y >= 0)
				pos.y = Mathf.Lerp(pos.y, 0, zoom);
			else
				pos.y = Mathf.Lerp(pos.y, 0, slide);
			// The height target falls from 0.5 to 0 over the first 0.5 s after binding.
			BoundItem.transform.localPosition = Vector3.Lerp(BoundItem.transform.localPosition, Vector3.up * Easing.PowerIn(0.5f, 0, 6, Mathf.InverseLerp(0.0f, 0.5f, TimeSinceBound)), slide); 
			BoundItem.transform.localRotation = Quaternion.Lerp(BoundItem.transform.localRotation, Quaternion.identity, turn);
			
			// After 0.5 s the zoom ends. The camera shakes away from the viewer and the container
			// is told of the slam.
			if (TimeSinceBound >= 0.5f)
			{
				// Finish parenting
				requireZoom = false;
				var seq = Container as SSlotted;
				Vector3 dir = (transform.position - Singleton<Scene>.Instance.CameraManager.MainCamera.transform.position).normalized;
				Singleton<Scene>.Instance.CameraManager.Shake(0.02f, 0.2f, -0.1f * dir);
				seq.NotifyTowerSlam(this);
			}
		}

		// Full scale unless the slot activated later than the container.
		if (TimeSinceActivation >= Container.TimeSinceActivation)
		{
			transform.localScale = Vector3.one;
		}
		else
		{
			// Width grows from 0.1 to 1 over the first 0.2 s, then a bubble squash runs from 0.2
			// to 1 s. Height is the inverse stretch, so sy 0.5 gives y 2.
			float sx = Easing.PowerInOut(0.1f, 1f, 3, Mathf.InverseLerp(0.0f, 0.2f, TimeSinceActivation));
			float sy = Easing.BubbleEase(0.5f, 1.0f, 1.0f, 5.0f, Mathf.InverseLerp(0.2f, 1f, TimeSinceActivation));
			float sz = 1.0f / sy;
			transform.localScale = sx * new Vector3(sy, sz, sy);
		}
	}
}
