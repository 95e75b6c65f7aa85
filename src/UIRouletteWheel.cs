/*
 * Runs the bonus roulette page: after a rewarded advert, Spin picks a target angle and LateUpdate
 * animates the spinner toward it, then raises the wheel and reveals the result. The target slot is
 * known as soon as the spin starts, so text, highlighting, Claim and Intercept read it from
 * spinEndAng instead of the live rotation. spinTime holds the state: −1 means not spun since
 * activation, 0 or more is the time a spin began, and −2 means the result was claimed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIRouletteWheel : UIPage, IUpgradeIntercept
{
	/// <summary>
	/// Each slot spans 45 degrees of the wheel.
	/// </summary>
	const float Arc = 45f;

	/// <summary>
	/// Timeline in seconds after a spin starts: the wheel turns from 0.5 to 7, and the container
	/// rises to its hold layout from 7.5 to 8.
	/// </summary>
	const float SpinStartTime = 0.5f;
	const float SpinEndTime = 7f;
	const float RaiseStartTime = 7.5f;
	const float RaiseEndTime = 8f;

	public DynamicTextSet DynamicText;
	public Image Source;
	public Button BTN_Spin;
	public RectTransform WheelReady, WheelHold, WheelSpinner, WheelContainer;
	RectTransformInfo sourceInfo, wheelInfo;
	public Graphic[] Graphics, WaitingGraphics, ResultGraphics;
	public UIRouletteItem[] Items;
	public Material Mat_Dim, Mat_Lit, Mat_Result;
	public Color Col_Dim = Color.white, Col_Lit = Color.white, Col_Result = Color.white;
	public Image IMG_Ticker;

	Vector3 startPos;
	/// <summary>
	/// Both angles start at minus half a slot, which GetRouletteItem maps to 337.5 degrees, slot 7
	/// before wrapping by the item count.
	/// </summary>
	float spinStartAng = -Arc / 2f, spinEndAng = -Arc / 2f;
	float spinTime = -1f;
	int spinI = -1;
	float spinT = -1f;

	public AudioSourceRandomizer Sound_TapButton, Sound_WheelTick, Sound_Stop, Sound_Accept;

	public new void Awake()
	{
		base.Awake();
		DynamicText.Initialise();
		wheelInfo = new RectTransformInfo(WheelContainer);
	}

	public override void Activate()
	{
		spinTime = -1f;
		// The source image's position is where the container flies in from during the first half
		// second.
		startPos = Source.transform.position;
		for (int i = 0; i < Items.Length; i++)
		{
			Items[i].SetData(Game.Instance.Technology.GetRouletteActivation(i));
		}

		base.Activate();
		Sound_TapButton.PlayOrNull();
		Scene.Instance.TimeQuality.Require(1.5f);
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public float TimeSinceSpin { get { return Time.time - spinTime; } }

	float GetWheelRot()
	{
		var up = WheelSpinner.up;
		// The spinner is rotated by the negative of the eased angle, so atan2 of its up vector's x
		// and y gives that angle back, in the range −180 to 180.
		return Mathf.Atan2(up.x, WheelSpinner.up.y) * Mathf.Rad2Deg;
	}

	int GetRouletteItem(bool live = true)
	{
		// The non-live form reads the spin target, so the result is known while the wheel is still
		// turning. E.g. −30 degrees repeats to 330, the floor of 330/45 is slot 7, and the modulo
		// wraps that into the item count.
		float angle = Mathf.Repeat(live ? GetWheelRot() : spinEndAng, 360f);
		int slot = Mathf.FloorToInt(angle / Arc);
		slot = (slot + Items.Length) % Items.Length;
		return slot;
	}

	string GetDurString(float dur)
	{
		return dur < 0f ? string.Empty : (" 在 " + UIGame.StringifyTime(TimeSpan.FromSeconds(dur)));
	}

	string GetItemString(TechnologyGame.RouletteActivation activ, string defStr = "")
	{
		var items = Game.Instance.Technology.RouletteItems;
		return activ.ItemId < 0 ? defStr : items[activ.ItemId].Description + GetDurString(activ.Duration);
	}

	public void PushText(DynamicTextSet dynamicText)
	{
		var roulette = Game.Instance.Technology.Roulette;
		var revealResult = Game.Instance.Technology.GetRouletteActivation(GetRouletteItem(false));

		dynamicText.SetDynamic("DResult", GetItemString(revealResult));
		dynamicText.SetDynamic("RResult", GetItemString(roulette, "看视频来转动转盘!"));
		// Spinner text appears only on this page's own text set or while the page is inactive: a
		// spin prompt when no roulette effect is running, otherwise the running effect's duration.
		dynamicText.SetDynamic("SpinnerTxt", (dynamicText == DynamicText || (!IsActive) ? roulette.ItemId < 0 ? "旋转" : UIGame.StringifyTime(TimeSpan.FromSeconds(roulette.Duration), UIGame.TimeFormat.TinySecondsPlus) : string.Empty));
	}

	public void LateUpdate()
	{
		float time = TimeSinceActivation;

		wheelInfo.Apply(WheelContainer, 1f);
		PushText(DynamicText);
		DynamicText.Push();

		// Raise, drag container back to hold
		float raiseT = spinTime == -1 ? 0f : Easing.PowerInOut(0f, 1f, 4f, Mathf.InverseLerp(RaiseStartTime, RaiseEndTime, TimeSinceSpin));
		// raiseT stays 0 until a spin, then eases from 0 to 1 between 7.5 and 8 seconds after it,
		// moving the container from the ready layout to the hold layout.
		WheelContainer.offsetMin = Vector2.Lerp(WheelReady.offsetMin, WheelHold.offsetMin, raiseT);
		WheelContainer.offsetMax = Vector2.Lerp(WheelReady.offsetMax, WheelHold.offsetMax, raiseT);
		WheelContainer.anchorMin = Vector2.Lerp(WheelReady.anchorMin, WheelHold.anchorMin, raiseT);
		WheelContainer.anchorMax = Vector2.Lerp(WheelReady.anchorMax, WheelHold.anchorMax, raiseT);
		// Over the first half second after activation the container is pulled from the source
		// image's position to its laid-out position.
		WheelContainer.position = Vector3.LerpUnclamped(startPos, WheelContainer.position, Easing.PowerInOut(0f, 1f, 3f, Mathf.InverseLerp(0f, 0.5f, time)));

		// Set button color
		if (BTN_Spin != null && BTN_Spin.targetGraphic != null)
		{
			BTN_Spin.targetGraphic.color = Scene.Instance.AdvertManager.RewardReady == false ? new Color(1f, 0f, 0.2f) : Color.white;
		}

		var pos = (WheelContainer.offsetMin + WheelContainer.offsetMax) / 2f;
		float t = Mathf.InverseLerp(SpinStartTime, SpinStartTime+1f, time);
		// After 0.5 seconds the container grows about its centre with a bubble ease; LerpUnclamped
		// keeps any ease value above 1 instead of capping it.
		float tSize = Easing.BubbleEase(Mathf.Lerp(0.2f, 0.8f, Mathf.InverseLerp(0f, 0.15f, t)), 1f, 1f, 5f, t);
		WheelContainer.offsetMin = Vector2.LerpUnclamped(pos, WheelContainer.offsetMin, tSize);
		WheelContainer.offsetMax = Vector2.LerpUnclamped(pos, WheelContainer.offsetMax, tSize);
		WheelContainer.localScale = Vector3.one * Easing.PowerOut(0.9f, 1f, 2f, Mathf.InverseLerp(0f, 0.2f, time));

		WheelSpinner.localRotation = Quaternion.AngleAxis(-Easing.BackOut(spinStartAng, spinEndAng, 0.1f, Mathf.InverseLerp(SpinStartTime, SpinEndTime, TimeSinceSpin)), Vector3.forward);

		UpdateGraphics(Graphics, TimeSinceActivation - 0.3f, TimeSinceDeactivation);
		UpdateGraphics(WaitingGraphics, spinTime < 0f ? TimeSinceActivation - SpinStartTime : Mathf.InverseLerp(0f, -1f, TimeSinceSpin - RaiseEndTime), TimeSinceDeactivation, true, true);
		UpdateGraphics(ResultGraphics, spinTime < 0f ? -1f : TimeSinceSpin - RaiseEndTime, TimeSinceDeactivation, true, true);

		float factor_Raw = Mathf.InverseLerp(SpinStartTime, SpinEndTime, TimeSinceSpin);
		float factor = Easing.PowerOut(Mathf.Abs(spinEndAng - spinStartAng), 1f, 10f, factor_Raw);
		float rot = GetWheelRot();
		// Angles are shifted by 7 degrees so ticks fire 7 degrees before each slot edge; rot2 is
		// the shifted distance to the nearest edge, from −22.5 to 22.5, and a change of newI plays
		// a tick and restarts the ticker's bounce.
		float rot2 = rot + 7f - Mathf.Round((rot + 7f) / Arc) * Arc;
		int newI = Mathf.FloorToInt((rot + 7f) / Arc);
		if (newI != spinI)
		{
			spinI = newI;
			spinT = Time.time;
			Sound_WheelTick.PlayOrNull();
		}

		// The ticker bounces from 25 degrees toward 0 over three seconds after a tick, but near an
		// edge it is pushed to a full 45: the blend weight 6·|rot2|/45 reaches 1 at 7.5 degrees,
		// so at 3 degrees the ticker sits 40 percent of the way from 45 to the bounce angle.
		float rotB = Easing.BubbleEase(25f, 0f, 1f, 5f, Mathf.InverseLerp(0f, 3f, Time.time - spinT));
		if (rot2 < 0f)
		{
			rotB = Mathf.Lerp(Arc, rotB, 6f * -rot2 / Arc);
		}
		else
		{
			rotB = Mathf.Lerp(Arc, rotB, 6f * rot2 / Arc);
		}
		IMG_Ticker.transform.localRotation = Quaternion.AngleAxis(rotB, Vector3.forward);

		// The previous frame's elapsed time is estimated by subtracting deltaTime, so the stop
		// sound plays once, on the frame the 8-second mark is crossed.
		float rtPre = TimeSinceSpin - Time.deltaTime;
		float rt = TimeSinceSpin;

		if (rtPre <= RaiseEndTime && rt > RaiseEndTime)
		{
			Sound_Stop.PlayOrNull();
		}

		for (int i = 0; i < Items.Length; i++)
		{
			UIRouletteItem item = Items[i];
			Material mat = null;
			if (TimeSinceSpin > SpinEndTime)
			{
				// Until 7 seconds after a spin every slot is dim; afterwards the target slot is
				// lit when spinTime is below 0, including after a claim, and takes the result
				// material otherwise. Before any spin spinTime is −1, so the elapsed time already
				// exceeds 7 and the resting slot is lit.
				mat = GetRouletteItem(false) != i ? Mat_Dim : (spinTime < 0f ? Mat_Lit : Mat_Result);
			}
			else
			{
				mat = Mat_Dim;
			}

			// The result colour fades in from the lit colour over 0.2 seconds after the latest
			// tick.
			var col = mat == Mat_Dim ? Col_Dim : mat == Mat_Lit ? Col_Lit : Color.Lerp(Col_Lit, Col_Result, Mathf.InverseLerp(0f, 0.2f, Time.time - spinT));

			item.SetMaterial(mat, col);
		}
	}

	void UpdateGraphics(Graphic[] graphics, float time, float untime, bool doAlpha = true, bool doPivot = false)
	{
		for (int i = 0; i < graphics.Length; i++)
		{
			Graphic graphic = graphics[i];
			if (graphic == null) { continue; }
			// Each graphic starts 0.1 seconds after the previous one and stays inactive until
			// then; it fades in over 0.15 seconds, or over 0.4 when its pivot also drops from 1.5
			// to 0.5.
			float startT = time - 0.1f * i;
			graphic.gameObject.SetActive(startT > 0f);

			if (startT <= 0f) { continue; }
			float t = Mathf.InverseLerp(0f, doPivot ? 0.4f : 0.15f, startT);
			if (doAlpha) { graphic.color = graphic.color.SetA(t); }
			if (doPivot)
			{
				RectTransform rt = graphic.rectTransform;
				rt.pivot = new Vector2(0.5f, Easing.PowerOut(1.5f, 0.5f, 2f, t));
			}
		}
	}

	/// <summary>
	/// Only a spun wheel can be claimed; the target slot is passed to RouletteSelect together with
	/// this page, and setting spinTime to −2 makes later calls return false.
	/// </summary>
	public bool Claim()
	{
		// Spun
		if (spinTime >= 0f)
		{
			var g = Game.Instance;
			int roulette = GetRouletteItem(false);
			g.Technology.RouletteSelect(roulette, this);
			spinTime = -2f;
			return true;
		}

		return false;
	}

	public void BeginSpin()
	{
		if (spinTime >= 0f)
		{
			var g = Game.Instance;
			int roulette = GetRouletteItem(false);

			// If the landed item's upgrade is an impulse, it is claimed first and BeginSpin runs
			// again a second later through Invoke, which finds the method by name; that second
			// call sees spinTime −2 and goes on to the advert prompt.
			if (g.Technology.GetRouletteItem(roulette).Upgrade.GetIsImpulse())
			{
				Claim();
				Invoke("BeginSpin", 1f);
				return;
			}
		}

		if (Scene.Instance.AdvertManager.RewardReady)
		{
			Game.Instance.ShowConfirm("奖金转盘", "观看视频来旋转转盘?", value => {
				if (!value) { return; }
				Spin();
			});
		}
		else
		{
			Game.Instance.ShowMessage("奖金转盘", "我们现在找不到视频。 过一会再来检查!", null, null, "好");
		}
	}

	public void Spin()
	{
		var ad = Scene.Instance.AdvertManager;
		DateTime startTime = DateTime.Now;
		// A failed advert that returns within 10 seconds cancels the spin; a failed one after 10
		// seconds or more still spins.
		ad.ShowRewardedAd(result => {
			if (!result)
			{
				if ((DateTime.Now - startTime) < TimeSpan.FromSeconds(10))
				{
					return;
				}
			}
			spinTime = Time.time;
			spinStartAng = GetWheelRot();
			// Adds four full turns and a random 0 to 359 degrees, rounds to a whole slot and adds
			// half a slot so the wheel stops mid-slot. E.g. start 10 and random 100 give 1550,
			// which rounds to 1530, and adding 22.5 gives 1552.5, which repeats to 112.5, slot 2.
			spinEndAng = Mathf.Round((spinStartAng + 360 * 4f + Random.Range(0, 360)) / Arc) * Arc + Arc / 2f;
			Scene.Instance.TimeQuality.Require(8);
		});
	}

	public void Keep()
	{
		if (Claim())
		{
			// Claims repeat a second apart through Invoke by name; once Claim returns false the
			// offers tab opens and the accept sound plays.
			Invoke("Keep", 1f);
		}
		else
		{
			Game.Instance.GameUI.WorldUI.TAB_Offers.NavigateToSelf();
			Sound_Accept.PlayOrNull();
		}
	}

	public void Intercept(ResourceSet set)
	{
		int roulette = GetRouletteItem(false);
		var game = Game.Instance;
		// The resource set is delivered as an animation starting from the target slot's effect
		// text.
		game.Deliver(new Game.ResourceDelivery(set).MakeAnimated(0.7f).SetSource(Items[roulette].TXT_Effect.rectTransform), true);
	}
}
