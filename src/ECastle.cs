/*
 * A castle whose visible parts, level label and hatch animation follow Game.Stats.CastleLevel.
 * LateUpdate caches the level and re-toggles transforms only when it changes, pops the level label
 * after a delay, adds a drop-in bounce plus an idle bob and sway to the rest pose saved in Awake,
 * and scrubs the Animator so each level spans 3 seconds of its clip. The Container must be an
 * SCastle.
 */
using System;
using TMPro;
using UnityEngine;

public class ECastle : Entity
{
	public Transform Visuals;
	/// <summary>
	/// These hold the rest pose. Offsets are added to it each frame, so motion never accumulates.
	/// </summary>
	private Vector3 visualsPosition;
	private Quaternion visualsRotation;
	
	public Animator Animator;

	public Transform IncomePivot;
	public TMP_Text TXT_Level;
	[NonSerialized]
	public bool Hatched;

	public TFormLevelData[] TForms;

	public float Magnitude = 0.1f;
	public Vector3 RotationRate = new Vector3(0.4f, 0.0f, 1.0f);
	public Vector3 RotationMagnitude = new Vector3(9.0f, 0.0f, 4.0f);

	/// <summary>
	/// Starting at -1 makes the first LateUpdate run UpdateVisuals for any non-negative level.
	/// </summary>
	private int level = -1;
	
	public int Level => Game.Stats.CastleLevel;

	public void Awake()
	{
		visualsPosition = Visuals.localPosition;
		visualsRotation = Visuals.localRotation;
	}

	public void UpdateVisuals()
	{
		for (int i=0; i<TForms.Length; i++)
		{
			TFormLevelData tform = TForms[i];
			
			bool activate = false;
			for (int l=0; l<tform.LevelRanges.Length; l++)
			{
				TFormLevelData.LevelRange range = tform.LevelRanges[l];
				// Ranges are half-open: Start 2 and End 5 cover levels 2, 3 and 4. A transform
				// with no ranges stays inactive.
				if (Level >= range.Start && Level < range.End)
					activate = true;
			}
			
			tform.Transform.gameObject.SetActive(activate);
		}
	}

	public void LateUpdate()
	{
		var seq = (SCastle)Container;
		// A null Container casts to null, and the frame is skipped.
		if (seq == null)
			return;

		if (level != Level)
		{
			level = Level;
			UpdateVisuals();
		}
		
		// Show animation
		if (TXT_Level != null)
		{
			// When SCastle is waiting on an animation, elapsed counts from 1.5 s after activation.
			// Otherwise 1000 shows the final state at once.
			float elapsed = seq.IsAnimationWaiting ? (Container.TimeSinceActivation - 1.5f) : 1000;

			var txt = TXT_Level.transform;
			// Before elapsed reaches 0 the label shows the previous level. For example, Level 4
			// shows "3" until 1.5 s after activation.
			TXT_Level.text = (Level + (elapsed >= 0 ? 0 : -1)).ToString();
			// The scale pops in over -0.05..0.1 s toward a target that eases from 1.3 to 1 over
			// the first second. After 1 s it stays at 1.
			txt.localScale = Vector3.one * (elapsed <= 1f ? Easing.PowerOut(1.0f, Easing.PowerInOut(1.3f, 1f, 2, Mathf.InverseLerp(0, 1, elapsed)), 2f, Mathf.InverseLerp(-0.05f, 0.1f, elapsed)) : 1);
		}
		
		// Update viz
		float totalElapsed = Mathf.InverseLerp(0, 25, Container.TimeSinceActivation);
		// The bob is a sine of height Magnitude with a 10 s period, since sin(t·π/5) repeats every
		// 10 s.
		Visuals.localPosition = visualsPosition + 
		                        new Vector3(0.0f, Easing.BubbleEase(Easing.PowerOut(2.0f, 0.3f, 3f,  Mathf.InverseLerp(0.0f, 0.05f, totalElapsed)), 0.0f, 1.0f, 5.0f, totalElapsed), 0.0f) +
		                        new Vector3(0, Magnitude * Mathf.Sin(Time.time * Mathf.PI / 5), 0);
		float time = Time.time;
		// Each axis sways by RotationMagnitude degrees at RotationRate radians per second.
		Visuals.localRotation = visualsRotation * 
		                        Quaternion.AngleAxis(RotationMagnitude.z * Mathf.Sin(time * RotationRate.z), Vector3.forward) * 
		                        Quaternion.AngleAxis(RotationMagnitude.y * Mathf.Sin(time * RotationRate.y), Vector3.up) *
		                        Quaternion.AngleAxis(RotationMagnitude.x * Mathf.Sin(time * RotationRate.x), Vector3.right);

		// Update hatch
		if (Animator != null)
		{
			var hatchSeq = (SCastle) Container;
			AnimatorStateInfo animState = Animator.GetCurrentAnimatorStateInfo(0);
			AnimatorClipInfo[] animInfo = Animator.GetCurrentAnimatorClipInfo(0);
			// This uses the first clip playing on layer 0.
			AnimationClip anim = animInfo[0].clip;
			
			// Each level owns 3 s of the clip. For a 12 s clip at level 2, start is 0.25 and
			// target is 0.5 − 1/60 ≈ 0.483. The small back-off keeps the pose inside that level's
			// segment.
			float normalizedStart = 3 * (level-1) / anim.length;
			float normalizedTarget = 3 * level / anim.length - (1f/60f);
			
			if (!hatchSeq.IsAnimationWaiting)
				normalizedStart = normalizedTarget;
			
			if (hatchSeq.TimeSinceActivation < 1)
				normalizedTarget = normalizedStart;
			
			if (animState.normalizedTime < normalizedTarget && normalizedTarget > normalizedStart)
			{
				// While the pose is short of the target it plays at normal speed, jumping forward
				// to the start if it is behind.
				Animator.speed = 1.0f;
				if (animState.normalizedTime < normalizedStart)
					Animator.Play(animState.shortNameHash, 0, normalizedStart);
			}
			else
			{
				// Otherwise it freezes, snapping to the target only when more than 0.01 off.
				Animator.speed = 0.0f;
				if (Mathf.Abs(animState.normalizedTime - normalizedTarget) > 0.01f)
					Animator.Play(animState.shortNameHash, 0, normalizedTarget);
			}
		}
	}

	public void SetHatched(bool hatched)
	{
		Hatched = hatched;
	}

	[Serializable]
	public struct TFormLevelData
	{
		public Transform Transform;
		public LevelRange[] LevelRanges;

		[Serializable]
		public struct LevelRange
		{
			public int Start, End;
		}
	}
}
