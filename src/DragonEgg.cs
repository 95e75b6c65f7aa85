/*
 * Each late update maps the castle's Level minus two, clamped to 0..2, to an animation stage. On a
 * stage change the egg cross-fades to the entry clip if the castle is waiting to animate, or else
 * to idle, hatching at stage 2. Other frames show or hide the egg top, baby dragon and light blast
 * by stage progress.
 */
using System;
using UnityEngine;

public class DragonEgg : MonoBehaviour
{
	[Serializable]
	public struct StageNames
	{
		public string Entry;
		public string Idle;
		public string[] IdleClips;
	}

	public int StageId;
	public Animator Animator;
	public StageNames[] Stages;
	public GameObject EggTop;
	public GameObject[] BabyDragon;
	public GameObject[] LightBlast;
	public ECastle Castle;
	public float[] StageTimers;

	private bool isAnimating;
	private int lastStageId = -1;

	public void OnEnable()
	{
		lastStageId = -1;
	}

	public void LateUpdate()
	{
		var castle = Castle.Container as SCastle;
		if (castle == null)
			return;

		StageId = Mathf.Clamp(Castle.Level - 2, 0, 2);

		var stageChange = lastStageId != StageId;
		if (stageChange)
		{
			isAnimating = castle.IsAnimationWaiting;
			if (isAnimating)
				Animator.CrossFade(Stages[StageId].Entry, 0.2f, 0, 0f);
			else
			{
				Animator.CrossFade(Stages[StageId].Idle, 0.2f, 0, 0f);
				if (StageId >= 2)
					Hatch();
			}
			lastStageId = StageId;
		}
		else
		{
			// The stage becomes fractional while an entry clip plays. For example, stage 1 at
			// normalized time 0.5 gives 0.5, which hides the egg top and shows the baby dragon.
			float stage = StageId;
			var stageInfo = Stages[StageId];

			var state = Animator.GetCurrentAnimatorStateInfo(0);
			var nstate = Animator.GetNextAnimatorStateInfo(0);

			if (state.IsName(stageInfo.Entry))
				stage += state.normalizedTime - 1;
			else if (nstate.IsName(stageInfo.Entry))
				stage += nstate.normalizedTime - 1;

			EggTop.SetActive(stage < 0.465f);
			for (int i = 0; i < BabyDragon.Length; i++)
			{
				BabyDragon[i].SetActive(stage >= 0.465f && stage <= 1.9f);
			}
			for (int i = 0; i < LightBlast.Length; i++)
			{
				LightBlast[i].SetActive(stage > 1.7f && stage < 2f);
			}

			// A random value below deltaTime fires about once per second on average.
			if (state.IsName(stageInfo.Idle) && UnityEngine.Random.value < Time.deltaTime)
			{
				if (stageInfo.IdleClips.Length > 0)
				{
					var anim = stageInfo.IdleClips.SelectRandom();
					Animator.CrossFade(anim, 0.1f);
				}
			}
		}
	}

	public void Hatch()
	{
		Castle.SetHatched(true);
	}
}
