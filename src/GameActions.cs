/*
 * Turns pointer gestures in the world into actions: tapping entities and opening crates, dragging
 * towers into slots or onto each other to merge, panning the camera, and swiping between stages on
 * the earth world. The public Begin, Update, End and Cancel methods form one gesture cycle. The
 * private BeginInteraction overload replaces the shared Input state on every mode change, and End
 * and Cancel both return the mode to None. A successful drag merge starts an auto-merge chain that
 * Update advances.
 */
using UnityEngine;

public class GameActions:MonoBehaviour, IInteractionBegin, IInteractionEnd, IInteractionUpdate, IInteractionCancel {
	public UIWorld					GameUI;
	public Game						Game					=> GameUI.Game;
	public World					World					=> Game.World;
	public InputData				Input;
	public struct InputData {
		public InputModes			Mode;
		public bool					IsActive;
		public float				BeginTime;
		public Entity				Entity;
		public Entity				Slot;
		public Ray					MouseRay;
		public Vector3				Delta;
		public Vector3				Velocity;
		public int					CrateOpenCount;
		public float				TimeSinceBegin			=> WorkingTime-BeginTime;
		}
	private CameraManager.Modification	cameraModification;
	private const float				DragPower				= 3f;
	public static float				WorkingTime				=> Time.unscaledTime;
	public enum						InputModes {
		None, CameraPan, ScenePan, EntityDrag, EntityTap, TowerHold
		}
	private AutoMergeData			autoMerge;
	/// <summary>
	/// This holds the follow-up merges after a drag merge. MergeCount comes from the technology
	/// state, and each step waits 0.3 seconds of scaled time after the previous one; a null tower
	/// gives a count of 0, which stops the chain.
	/// </summary>
	private struct					AutoMergeData {
		public int					MergeCount;
		public ETower				Tower;
		public float				MergeTime;
		public float				NextMergeTime			=> MergeTime+0.3f;
		public bool					IsValid					=> MergeCount>0 && Tower!=null && Tower.Stage!=null;
		}
	private void					BeginAutoMerge(ETower tower) {
		autoMerge				= new AutoMergeData() {
									MergeCount		= tower==null?0:Game.Technology.State.AutoMergeCount,
									Tower			= tower,
									MergeTime		= Time.time
									};
		}
	/// <summary>
	/// The previous drag target is told it is no longer dragged before Input is replaced wholesale,
	/// which also resets Velocity, Slot and CrateOpenCount.
	/// </summary>
	private void					BeginInteraction(Performance performance, InputModes mode, Entity entity=null) {
		switch (Input.Mode) {
			case InputModes.EntityDrag:	if (Input.Entity!=null) {	Input.Entity.NotifyDragging(false);	}	break;
			}
		Input						= new InputData() {
									Mode		= mode,
									IsActive	= false,
									BeginTime	= WorkingTime,
									Entity		= entity
									};

		switch (Input.Mode) {
			case InputModes.None:		{
				if (cameraModification!=null) {
					Singleton<Scene>.Instance.CameraManager.EndModification(ref cameraModification, 1);
					}
				break;
				}
			case InputModes.CameraPan:	{
				if (cameraModification==null) {
					CameraManager		cameraManager		= Singleton<Scene>.Instance.CameraManager;
					Ray					ray					= cameraManager.MainCamera.ScreenPointToRay(performance.ClickPosition);
					Vector3 dir = (ray.ProjectTo(Vector3.up, 0)-cameraManager.MainCamera.transform.position).normalized;
					cameraModification	= Singleton<Scene>.Instance.CameraManager.BeginModification(
											-0.04f * dir, Quaternion.identity, 0.04f, float.MaxValue);
					}
				Input.IsActive			= true;
				break;
				}
			case InputModes.EntityDrag:	{
				Input.Entity.NotifyDragging(true);
				break;
				}
			case InputModes.TowerHold:	{
				if (Input.Entity!=null) {
					var towerHoldDialog	= Game.DialogBoxes.DLG_TowerDetails;
					towerHoldDialog.InitialiseAndShow(null, (ETower)Input.Entity);
					Input.IsActive		= true;
					}
				break;
				}
			}
		}
	private bool					IsDrag(Performance performance, float threshold=16) {
		return performance.TotalDrag>=threshold;
		}
	/// <summary>
	/// Resets to None, then hit-tests under the press. A hit enters EntityTap, a miss on the earth
	/// world enters ScenePan, and otherwise the mode stays None. Pressing the tower an auto-merge
	/// chain is using stops the chain.
	/// </summary>
	public void						BeginInteraction(Performance performance) {
		if (World==null) {	return;	}
		Camera						camera					= World.Camera;
		if (camera!=null) {
			using (var enableScope  = new GOEnable(camera, true)) {
				}
			}

		BeginInteraction(performance, InputModes.None);
		CameraManager				cameraManager			= Singleton<Scene>.Instance.CameraManager;
		Ray							ray						= cameraManager.MainCamera.ScreenPointToRay(performance.ClickPosition);
		Entity						hittestResult			= Hittest(ray);
		if (autoMerge.Tower == hittestResult) {
			BeginAutoMerge(null);
			}
		if (hittestResult!=null) {
			BeginInteraction(performance, InputModes.EntityTap, hittestResult);
			}
		else if (Game.World is WEarth) {
			BeginInteraction(performance, InputModes.ScenePan);
			}
		}
	public void						UpdateInteraction(Performance performance) {
		if (World==null) {	return;	}
		Camera						camera					= World.Camera;
		if (camera==null) {	return;	}

		Ray							rayOld					= camera.ScreenPointToRay(performance.OldPosition);
		Ray							ray						= camera.ScreenPointToRay(performance.CurrentPosition);

		// Promotion happens once per press. Past 16 units of drag, a draggable tapped entity
		// becomes EntityDrag. A press held over 0.5 seconds without dragging on a tower becomes
		// TowerHold, which sets IsActive so the dialog opens once.
		if (!Input.IsActive) {
			if (IsDrag(performance, 16)) {
				bool dragCamera	= false;
				switch (Input.Mode) {
					case InputModes.EntityTap: {
						if (Input.Entity is IEntityDraggable) {
							BeginInteraction(performance, InputModes.EntityDrag, Input.Entity);
							Input.IsActive	= true;
							}
						break;
						}
					}
				if (dragCamera) {
					BeginInteraction(performance, InputModes.CameraPan);
					Input.IsActive		= true;
					}
				}
			else if (Input.TimeSinceBegin>0.5f) {
				ETower towerRel			= Input.Entity as ETower;
				if (towerRel!=null) {
					BeginInteraction(performance, InputModes.TowerHold, towerRel);
					}
				}
			}
		// Delta is this frame's movement of the pointer's world point. Velocity adds Delta per
		// second, with frame time floored at 0.01 s, and LateUpdate decays it.
		Input.Delta					= Collide(ray) - Collide(rayOld);
		Input.Velocity				+= Input.Delta / Mathf.Max(Time.deltaTime, 0.01f);
		Input.MouseRay				= ray;
		switch (Input.Mode) {
			case InputModes.CameraPan: {
				if (Input.IsActive) {
					Ray				screenMidRay			= camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
					Vector3			screenMidPoint			= screenMidRay.ProjectTo(Vector3.up, 0);
					// The camera moves by the negative of the pointer's ground movement, so the
					// point under the finger stays under it.
					Vector3			pointMovement			= screenMidPoint - (ray.ProjectTo(Vector3.up, 0) - rayOld.ProjectTo(Vector3.up, 0));
					camera.transform.position				+= pointMovement - screenMidPoint;
					}
				break;
				}
			case InputModes.EntityTap: {
				Stage				stage					= Input.Entity.Container as Stage;
				if (stage == null) {
					stage				= Game.Earth.Stage;
					}
				if (stage==null) {	break;	}
				
				// Sweeping a tap across unopened crates opens them, up to CrateOpenDragCount per
				// press. The index is revisited after each tap, so a box that leaves the list does
				// not cause the next one to be skipped. An entry that stays is passed over once it
				// reports IsOpened, and otherwise the counter cap ends the loop.
				for (int i=0;i<stage.Boxes.Count;i++) {
					if (Input.CrateOpenCount>=Game.Technology.State.CrateOpenDragCount) {
						break;
						}
					var box		= stage.Boxes[i];
					if (box.IsOpened) {
						continue;
						}
					if (box.Raycast(Input.MouseRay, 10000)==null) {
						continue;
						}
					box.NotifyTapped(Input.MouseRay);
					i--;
					Input.CrateOpenCount++;
					}
				break;
				}
			case InputModes.EntityDrag: {
				Game.NotifyHolding(true);
				if (Input.Entity!=null) {
					Input.Entity.transform.position	+= Input.Delta;
					}
				// Input.Slot is recomputed each frame. On a slotted stage it is the unlocked slot
				// with the lowest score under 25; otherwise it is another tower on the stage
				// scoring at most 1.
				Stage			stage					= Input.Entity == null?null:Input.Entity.Container as Stage;
				Input.Slot		= null;
				float			slotDistance			= 25;
				if (stage is SSlotted) {
					var slotted			= (SSlotted)stage;
					for (int i=0;i<slotted.Slots.Count;i++) {
						var				slot			= slotted.Slots[i];
						if (!slot.Unlocked) {
							continue;
							}
						float			distance		= GetDistanceToInput(slot);
						if (distance>=slotDistance) {
							continue;
							}
						slotDistance	= distance;
						Input.Slot		= slot;
						}
					}
				else if (stage!=null) {
					slotDistance		= Mathf.Min(slotDistance, 1f);
					for (int i=0;i<stage.Towers.Count;i++) {
						if (stage.Towers[i]==Input.Entity) {
							continue;
							}
						float		distance			= GetDistanceToInput(stage.Towers[i]);
						if (distance>slotDistance) {
							continue;
							}
						slotDistance	= distance;
						Input.Slot		= stage.Towers[i];
						}
					}
				break;
				}
			case InputModes.ScenePan: {
				var					earth				= Game.World as WEarth;
				if (earth!=null) {
					float			futureStageF		= earth.StageIdF;
					float			maxFutureStageI		= Game.GetMaxStage();
					futureStageF	= STForm(futureStageF);
					maxFutureStageI	= STForm(maxFutureStageI);
					// The position and the max stage are moved into STForm's warped space. The
					// position is shifted by half the vertical swipe as a fraction of screen
					// height, soft-clamped against 0 and the warped max, then mapped back.
					futureStageF	= futureStageF.SoftClamp(-performance.Delta.y / Screen.height/2, 0, maxFutureStageI, 50);
					futureStageF	= STFormI(futureStageF);
					earth.StageIdF	= futureStageF;

					}
				break;
				}
			}
		}
	/// <summary>
	/// Maps the fraction f to log base 3 of 2f+1 and keeps whole stages fixed, so 0.5 becomes about
	/// 0.63; STFormI undoes this. A steady warped swipe moves the real position about three times
	/// faster just before the next stage than just after the current one.
	/// </summary>
	float							STForm(float value) {
		return	Mathf.Floor(value) + Mathf.Log(2*Mathf.Repeat(value, 1)+1)/Mathf.Log(3);
		}
	float							STFormI(float value) {
		return	Mathf.Floor(value) + (Mathf.Pow(3, Mathf.Repeat(value, 1))-1)/2;
		}
	/// <summary>
	/// Lower scores mean closer. An occupied slot whose tower can't merge with the dragged one
	/// scores float.MaxValue. Mergeable slots and towers have their score divided by 4 to favour
	/// merges. With no velocity, the score is the squared distance from the pointer ray.
	/// </summary>
	private float					GetDistanceToInput(Entity entity) {
		float				length					= 1;
		bool				mergeSlot				= false;
		ESlot				slotRel					= entity as ESlot;
		if (slotRel!=null && slotRel.BoundItem!=null && slotRel.BoundItem!=Input.Entity) {
			if (Input.Entity is ETower && slotRel.BoundItem is ETower) {
				ETower		tower1					= (ETower)slotRel.BoundItem;
				if (tower1.CanMerge((ETower)Input.Entity)) {
					mergeSlot						= true;
					}
				}
			if (!mergeSlot) {
				return float.MaxValue;
				}
			length			= 4;
			}
		if (entity is ETower && Input.Entity is ETower && ((ETower)entity).CanMerge((ETower)Input.Entity)) {
			length			= 4;
			}
		Ray					ray						= Input.MouseRay;
		Vector3				direction_length		= Input.Velocity * (mergeSlot?0.01f:0.04f);
		float				directionMagnitude		= direction_length.magnitude;
		float				result					= 0;
		const float			directionLengthPow		= 0.5f;
		if (directionMagnitude <= float.Epsilon) {
			result	= ray.DistanceSqrTo(entity.transform.position);
			}
		else {
			// Moving input shifts the entity's point back along the scaled velocity times the
			// square root of its length. The offset from the ray is then damped by 1+0.3m along
			// the motion and only by 1+0.03m sideways. At speed 100 without a merge slot, m
			// becomes 8, giving divisors of 3.4 and 1.24.
			float			pow						= Mathf.Pow(directionMagnitude, directionLengthPow);
			direction_length					*= pow;
			directionMagnitude					*= pow;
			Vector3			pos0					= entity.transform.position - direction_length;
			Vector3			dir						= ray.ProjectTo(pos0) - pos0;
			float			dot						= Vector3.Dot(dir, Input.Velocity);
			Vector3			cross					= Vector3.Cross(Input.Velocity, ray.direction);
			Vector3			zz						= cross.normalized;
			Vector3 yy = Vector3.Cross(zz, ray.direction).normalized;
			float			ygre					= Vector3.Dot(dir, yy) / (1+0.3f* directionMagnitude);
			float			zgre					= Vector3.Dot(dir, zz) / (1+0.03f*directionMagnitude);
			Vector2			center					= new Vector2(ygre, zgre);
			result	= center.sqrMagnitude;
			}
		result					/= length;
		return result;
		}
	/// <summary>
	/// Eases the dragged entity toward the pointer's world point. The duration argument
	/// 0.3/(1+0.02v²) shrinks as speed grows.
	/// </summary>
	public void						Update() {
		UpdateAutoMerge();
		switch (Input.Mode) {
			case InputModes.EntityDrag: {
				var				entityRel				= Input.Entity;
				if (entityRel==null) {	return;	}
				var				sqrVelocity				= Input.Velocity.sqrMagnitude;
				entityRel.transform.position			= Vector3.Lerp(entityRel.transform.position,
															Collide(Input.MouseRay),
															Easing.StatefulPowerInOut(
																Input.TimeSinceBegin, Time.deltaTime,
																0.3f / (1+sqrVelocity*0.02f),
																3));
				break;
				}
			}
		}
	/// <summary>
	/// Runs one merge per 0.3 seconds. It merges the nearest tower on the same stage that can merge
	/// with the chain's tower, and the result becomes the chain's tower. The chain stops when the
	/// count runs out or a merge reaches the next stage.
	/// </summary>
	private void					UpdateAutoMerge() {
		if (!autoMerge.IsValid) {	return;	}
		if (Time.time<=autoMerge.NextMergeTime) {	return;	}
		if (autoMerge.Tower == null) {	return; }
		Stage					stageRel				= autoMerge.Tower.Stage;
		if (stageRel==null) {	return;	}
		ETower					closestTower			= null;
		for (int i=0;i<stageRel.Towers.Count;i++) {
			var					trgTower				= stageRel.Towers[i];
			if (!trgTower.CanMerge(autoMerge.Tower)) {	continue;	}
			if (closestTower==null || (trgTower.transform.position-autoMerge.Tower.transform.position).magnitude
					<(closestTower.transform.position-autoMerge.Tower.transform.position).magnitude) {
				closestTower	= trgTower;
				}
			}
		if (closestTower!=null) {
			var					mergeParams				= PerformMerge(autoMerge.Tower, closestTower);
			autoMerge.Tower		= mergeParams.Out_Tower;
			autoMerge.MergeTime	= Time.time;
			autoMerge.MergeCount--;
			if (mergeParams.IsNextStage) {
				BeginAutoMerge(null);
				}
			}
		}
	public void						LateUpdate() {
		// The decay is frame-rate independent: a factor of 1e-16 per second, or about 0.54 per
		// frame at 60 fps.
		Input.Velocity	*= Mathf.Pow(1e-16f, Time.deltaTime);
		}
	public void						CancelInteraction(Performance performance) {
		switch (Input.Mode) {
			case InputModes.EntityDrag:	{
				Game.NotifyHolding(false);
				break;
				}
			}
		BeginInteraction(performance, InputModes.None);
		}
	public void						EndInteraction(Performance performance) {
		switch (Input.Mode) {
			case InputModes.EntityTap: {
				// A tap counts only if it was never promoted and total drag stayed under 64, a
				// looser bound than the 16 that promotes a draggable entity.
				if (!Input.IsActive && !IsDrag(performance, 64) && Input.Entity!=null) {
					var cameraManager	= Singleton<Scene>.Instance.CameraManager;
					Ray					ray				= cameraManager.MainCamera.ScreenPointToRay(performance.ClickPosition);
					Input.Entity.NotifyTapped(ray);
					}
				break;
				}
			case InputModes.EntityDrag: {
				// A slot holding a non-tower is ignored, and the target tower is the slot's bound
				// tower or the tower under the pointer. A possible merge runs and starts a chain.
				// An empty slot takes the tower and frees its old slot. Otherwise both slots are
				// rebound to what they held.
				Stage	stage				= (Stage)Input.Entity.Container;
				ESlot	slotWasAt			= stage.TryGetSlotForEntity(Input.Entity);
				ESlot	gotSlot				= Input.Slot as ESlot;
				if (gotSlot!=null && gotSlot.BoundItem!=null && !(gotSlot.BoundItem is ETower)) {
					gotSlot					= null;
					}
				ETower	thisTower			= (ETower)Input.Entity;
				ETower	trgTower			= gotSlot==null?Input.Slot as ETower:(ETower)gotSlot.BoundItem;
				bool	mergeOP				= false;
				if (thisTower!=null && trgTower!=null && thisTower.CanMerge(trgTower)) {
					ETower.MergeParameters mergeParams	= PerformMerge(thisTower, trgTower);
					if (mergeParams.HasOccurred) {
						mergeOP				= true;
						BeginAutoMerge(mergeParams.Out_Tower);
						}
					}
				if (!mergeOP && thisTower!=null && trgTower==null && gotSlot!=null) {
					if (slotWasAt!=null)	{	slotWasAt.Bind(null, false);	}
					if (gotSlot!=null)		{	gotSlot.Bind(thisTower, false);	}
					mergeOP			= true;
					}
				if (!mergeOP) {
					if (slotWasAt!=null)	{	slotWasAt.Bind(thisTower, false);	}
					if (gotSlot!=null)		{	gotSlot.Bind(trgTower, false);	}
					}
				Game.NotifyHolding(false);
				break;
				}
			case InputModes.ScenePan: {
				var					earth				= Game.World as WEarth;
				if (earth!=null) {
					// A quick release under 0.3 s that still rounds to the current stage steps one
					// stage toward the drift. It must have dragged over 4% of the shorter screen
					// side, which is 43.2 units on a 1080-wide screen.
					int				nextStageId			= Mathf.RoundToInt(earth.StageIdF);
					float			swipeDampening		= Mathf.Min(Screen.height,Screen.width)*0.04f;
					if (nextStageId==earth.StageId && performance.TimeDown<0.3f
							&& performance.TotalDrag>swipeDampening) {
						nextStageId		= earth.StageId + (earth.StageIdF>earth.StageId?1:-1);
						}
					nextStageId				= Mathf.Clamp(nextStageId, 0, Game.GetMaxStage());
					earth.SetActiveStageId(nextStageId, true);
					if (performance.TimeDown<0.3f) {
						earth.ForceStageChangeQuick();
						}
					}
				break;
				}
			}
		BeginInteraction(performance, InputModes.None);
		}
	/// <summary>
	/// Both slots are unbound before merging. The result takes tower1's former slot if it shares
	/// its container, otherwise a random available slot of its stage.
	/// </summary>
	private ETower.MergeParameters	PerformMerge(ETower tower0, ETower tower1) {
		ETower.MergeParameters		mergeParams				= tower0.GetMergeResult(tower1);
		if (!mergeParams.GetCanMerge()) {	return mergeParams;	}
		ESlot	slot0			= tower0.Stage.TryGetSlotForEntity(tower0);
		ESlot	slot1			= tower1.Stage.TryGetSlotForEntity(tower1);
		if (slot0!=null)		{	slot0.Bind(null, false);	}
		if (slot1!=null)		{	slot1.Bind(null, false);	}
		mergeParams.Animate			= true;
		mergeParams					= tower0.Merge(tower1, mergeParams, null);
		ETower		gotTower		= mergeParams.Out_Tower;
		if (gotTower!=null) {
			ESlot	gotSlot			= slot1;
			if (gotSlot==null || gotTower.Container!=gotSlot.Container) {
				gotSlot				= ((Stage)gotTower.Container).TryGetSlotRandomAvailable();
				}
			if (gotSlot!=null) {
				gotSlot.Bind(gotTower, false);
				}
			}
		return	mergeParams;
		}
	/// <summary>
	/// The stage's sphere collider, grown by 1 only for the raycast, wins if hit. Otherwise the
	/// plane collider's point is used if it lies above the fallback projection.
	/// </summary>
	private Vector3					Collide(Ray ray) {
		Vector3						result					= ray.ProjectTo(Vector3.up, 1);
		Stage						stage					= World==null?null:World.Stage;
		if (stage==null) {	return result;	}

		var				sphereCollider			= stage.SphereCollider;
		if (sphereCollider!=null) {
			float					radius					= sphereCollider.radius;
			sphereCollider.radius							+= 1;
			bool					raycast					= sphereCollider.Raycast(ray, out RaycastHit raycastHit, float.MaxValue);
			sphereCollider.radius							= radius;
			if (raycast) {
				return	raycastHit.point;
				}
			}

		Transform		planeCollider			= stage.PlaneCollider;
		if (planeCollider!=null) {
			Vector3					point					= ray.ProjectTo(planeCollider.forward, planeCollider.position);
			if (point.y>result.y) {
				return point;
				}
			}

		return result;
		}
	private Entity					Hittest(Ray mray) {
		Stage						stage		= World.Stage;
		return	stage==null?null:stage.HitTest(mray);
		}
	/// <summary>
	/// Returns the unlocked slot nearest the ray with no cutoff, or null on non-slotted stages.
	/// </summary>
	private ESlot					HittestSlot(Ray mray) {
		SSlotted					slotted		= World.Stage as SSlotted;
		if (slotted==null) {
			return	null;
			}
		ESlot						result		= null;
		float						resDist		= float.MaxValue;
		for (int i=0;i<slotted.Slots.Count;i++) {
			ESlot					slot		= slotted.Slots[i];
			if (!slot.Unlocked) {
				continue;
				}
			float					sqrDist		= mray.DistanceSqrTo(slot.transform.position);
			if (sqrDist<resDist) {
				resDist		= sqrDist;
				result		= slot;
				}
			}
		return	result;
		}
	}
