/// <summary>
/// Drives the camera move between two neighbouring stages while the world's fractional stage index
/// sits between them. UpdateCamera picks the transition for the two stages around StageIdF, keeps
/// both of its stages loading, and switches the world camera from entry to exit stage at the
/// transition's CriticalLerp. It feeds a CameraManager modification with a blended FOV, offset and
/// rotation so the view travels from one stage camera toward the other. It also fades a white
/// overlay that peaks midway between stages 2 and 3. Awake and NotifyLoadPoint only toggle which
/// transition objects are active.
/// </summary>
public class Sequence_StageTransition : UnityEngine.MonoBehaviour
{
	private StageTransition currentTransition;
	public StageTransition[] Transitions;
	/// <summary>
	/// Held while a transition runs, and ended with no fade time once none does.
	/// </summary>
	private CameraManager.Modification camModification;
	private ColourStack.Instance colourOverlay;
	/// <summary>
	/// Index of the next transition NotifyLoadPoint shows.
	/// </summary>
	private int loadId;
	public void Awake()
	{
		for (int i = 0; i < Transitions.Length; i++)
		{
			Transitions[i].gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Does nothing and returns false while a transition runs; otherwise activates only the
	/// transition at loadId and then advances loadId, returning true while the value before the
	/// advance was at most the array length.
	/// </summary>
	public bool NotifyLoadPoint()
	{
		if (currentTransition != null)
		{
			return false;
		}
		for (int i = 0; i < Transitions.Length; i++)
		{
			Transitions[i].gameObject.SetActive(loadId == i);
		}
		return loadId++ <= Transitions.Length;
	}
	/// <summary>
	/// Returns the first transition that reports covering s0 to s1, or null.
	/// </summary>
	public StageTransition GetTransition(Stage s0, Stage s1)
	{
		for (int i = 0; i < Transitions.Length; i++)
		{
			if (Transitions[i].IsTransitionFor(s0, s1))
			{
				return Transitions[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Ends any running transition first, leaves only the new one active, and requires full time
	/// quality; a null transition deactivates all of them.
	/// </summary>
	public void BeginTransition(StageTransition transition)
	{
		if (currentTransition != null)
		{
			EndTransition();
		}
		currentTransition = transition;
		for (int i = 0; i < Transitions.Length; i++)
		{
			Transitions[i].gameObject.SetActive(false);
		}
		if (currentTransition != null)
		{
			currentTransition.gameObject.SetActive(true);
		}
		Scene.Instance.TimeQuality.Require(1.0f);
	}
	public void EndTransition()
	{
		if (currentTransition != null)
		{
			currentTransition.gameObject.SetActive(false);
		}
		currentTransition = null;
	}
	public void UpdateCamera()
	{
		Game game = Scene.Instance.Game;
		WEarth world = game.World as WEarth;
		CameraManager cameraMgr = Scene.Instance.CameraManager;
		// Overlay alpha peaks at 0.8 when StageIdF is 2.5 and falls to zero half a stage either
		// side: 2.25 gives a lerp factor of 0.5, so 0.4. Mathf.Lerp clamps, so any index outside 2
		// to 3 gives zero.
		UnityEngine.Color c = UnityEngine.Color.white.SetA(UnityEngine.Mathf.Lerp(0.8f, 0.0f, UnityEngine.Mathf.Abs((world.StageIdF - 2.5f) / 0.5f)));
		// The overlay instance is created once, retinted while alpha is positive, and removed when
		// it reaches zero.
		if (c.a > 0)
		{
			if (colourOverlay == null)
			{
				colourOverlay = game.WorldUI.Overlay_Game.AddInstance(c, 0.0f, float.MaxValue, 0.0f);
			}
			colourOverlay.Tint = c;
		}
		else if (colourOverlay != null)
		{
			game.WorldUI.Overlay_Game.RemoveInstance(ref colourOverlay);
		}
		bool endTransition = false;
		// A fractional index means the view is between stages; flooring and clamping to Length-2
		// keeps s1 in range, e.g. 1.3 gives stages 1 and 2.
		if (UnityEngine.Mathf.RoundToInt(world.StageIdF) != world.StageIdF)
		{
			int s0i = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(world.StageIdF), 0, world.Stages.Length - 2);
			int s1i = s0i + 1;
			Stage s0 = world.Stages[s0i];
			Stage s1 = world.Stages[s1i];
			StageTransition t = GetTransition(s0, s1);
			if (currentTransition != t)
			{
				BeginTransition(t);
			}
		}
		else
		{
			endTransition = true;
		}
		// A transition is kept while either of its stages is still loading, even once the index is
		// whole.
		bool isLoaded0 = true, isLoaded1 = true;
		if (currentTransition != null)
		{
			isLoaded0 = currentTransition.Entry.Stage.TryLoad();
			isLoaded1 = currentTransition.Exit.Stage.TryLoad();
			if (!isLoaded0 || !isLoaded1)
			{
				endTransition = false;
			}
		}
		if (endTransition)
		{
			EndTransition();
		}
		if (currentTransition != null)
		{
			if (camModification == null)
			{
				camModification = cameraMgr.BeginModification();
			}
			StageTransition.Interface interface0 = currentTransition.Entry;
			StageTransition.Interface interface1 = currentTransition.Exit;
			int i0 = -1, i1 = -1;
			for (int i = 0; i < world.Stages.Length; i++)
			{
				if (world.Stages[i] == interface0.Stage)
				{
					i0 = i;
				}
				if (world.Stages[i] == interface1.Stage)
				{
					i1 = i;
				}
			}
			// Progress from entry to exit: entry 1, exit 2 and an index of 1.3 give 0.3. Past
			// CriticalLerp the world camera belongs to the exit stage.
			float lt = (world.StageIdF - i0) / (i1 - i0);
			bool isMax = lt > currentTransition.CriticalLerp;
			int sId = isMax ? i1 : i0;
			world.SetCameraStage(sId);
			Stage criticalStage = world.Stages[sId];
			if (criticalStage == interface0.Stage)
			{
				currentTransition.SetToEntry();
			}
			else if (criticalStage == interface1.Stage)
			{
				currentTransition.SetToExit();
			}
			// Each stage camera's pose in its own stage's space; mapping one camera's position
			// through both pivots places it in the other stage's frame.
			UnityEngine.Matrix4x4 entryCamMatrix = interface0.Stage.transform.worldToLocalMatrix *
				interface0.Stage.Camera.transform.localToWorldMatrix;
			UnityEngine.Matrix4x4 exitCamMatrix = interface1.Stage.transform.worldToLocalMatrix *
				interface1.Stage.Camera.transform.localToWorldMatrix;
			UnityEngine.Vector3 entryCam = entryCamMatrix.MultiplyPoint3x4(UnityEngine.Vector3.zero);
			UnityEngine.Vector3 exitCam = exitCamMatrix.MultiplyPoint3x4(UnityEngine.Vector3.zero);
			UnityEngine.Vector3 exitPivot_in_s0 =
				interface0.Pivot.transform.worldToLocalMatrix.MultiplyPoint3x4(
				interface1.Pivot.transform.localToWorldMatrix.MultiplyPoint3x4(exitCam));
			UnityEngine.Vector3 exitOffset = exitPivot_in_s0 - entryCam;
			UnityEngine.Vector3 entryPivot_in_s1 =
				interface1.Pivot.transform.worldToLocalMatrix.MultiplyPoint3x4(
				interface0.Pivot.transform.localToWorldMatrix.MultiplyPoint3x4(entryCam));
			UnityEngine.Vector3 entryOffset = entryPivot_in_s1 - exitCam;
			// The offset used always runs from the critical stage's camera to the other stage's
			// camera, in the critical stage's frame.
			UnityEngine.Vector3 offset = isMax ? entryOffset : exitOffset;
			// lt_1 keeps the real progress for the camera, while the visibility is held at 0.65 or
			// above while the entry is loading and at 0.35 or below while the exit is.
			float lt_1 = lt;
			if (!isLoaded0)
			{
				lt = UnityEngine.Mathf.Max(lt, 0.65f);
			}
			if (!isLoaded1)
			{
				lt = UnityEngine.Mathf.Min(lt, 0.35f);
			}
			currentTransition.SetVisibility(lt);
			UnityEngine.Quaternion transitionCamRot = StageTransition.GetFromMatrix(
				exitCamMatrix *
				interface1.Pivot.transform.localToWorldMatrix *
				interface0.Pivot.transform.worldToLocalMatrix *
				UnityEngine.Matrix4x4.Inverse(entryCamMatrix));
			// FOV is stored relative to the critical stage camera's own FOV.
			camModification.FOV = UnityEngine.Mathf.Lerp(
				interface0.Stage.Camera.fieldOfView,
				interface1.Stage.Camera.fieldOfView, lt_1) - criticalStage.Camera.fieldOfView;
			// Offset and rotation are zero at the critical stage's end of the range and grow
			// toward the switch point: before it they scale with progress and after it with the
			// progress left, and the exit-side rotation is measured back from the full turn.
			camModification.Offset = offset * (isMax ? 1.0f - lt_1 : lt_1);
			camModification.Rotation =
				(isMax ? UnityEngine.Quaternion.Inverse(transitionCamRot) : UnityEngine.Quaternion.identity) *
				UnityEngine.Quaternion.Lerp(UnityEngine.Quaternion.identity, transitionCamRot, lt_1);
		}
		else
		{
			if (camModification != null)
			{
				cameraMgr.EndModification(ref camModification, 0.0f);
			}
		}
	}
	private void SetActive(Stage stage, bool enable)
	{
		if (stage.gameObject.activeSelf == enable)
		{
			return;
		}
		stage.gameObject.SetActive(enable);
	}
}
