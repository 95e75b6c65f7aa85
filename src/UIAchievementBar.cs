/*
 * Shows a pop-up banner when an achievement level is reached, animating for Duration seconds. Show
 * records the achievement, its level and the start time, fills the text, activates the object and
 * plays a sound; Update hides it once Duration has passed. LateUpdate runs the timeline: the
 * banner slides in, the star for the new level glows and spins between 1 and 2 seconds, a sound
 * plays at 1.3 seconds, and the banner slides out in the last half second. A Scene.Busy marker is
 * held for as long as the object is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIAchievementBar : MonoBehaviour
{
	public DynamicTextSet		DynamicText;
	public Image				Icon;
	public Color				Star_EmtpyC = Color.gray;
	public Color				Star_FilledC = Color.yellow;
	public Image				StarPrefab;
	private Image				starGlow;
	public Gradient				Star_Filling;

	[System.NonSerialized]
	public Achievement			Achievement;
	[System.NonSerialized]
	public int					Level;

	private List<Image>			stars = new List<Image>();

	private Scene.Busy			busy;
	/// <summary>
	/// -100 marks the banner as idle: Activated is false and TimeSinceActivation reads large, so
	/// nothing animates.
	/// </summary>
	private float				activationTime = -100;
	public float				TimeSinceActivation { get { return Time.time - activationTime; } }
	public bool					Activated { get { return activationTime >= 0f; } }

	public const float			Duration = 5f;


	public void Awake()
	{
		StarPrefab.gameObject.SetActive(false);
		// The glow is a separate copy of the hidden star prefab, placed under the banner's parent
		// so it can sit over any star.
		starGlow = UnityExt.Instantiate(StarPrefab, transform.parent, false, true);
	}

	public void Show(Achievement achievement)
	{
		Achievement = achievement;
		// The level is the whole part of Progress: Progress 2.4 gives Level 2, so description
		// index 1 and star index 1 are shown.
		Level = Mathf.FloorToInt(Achievement.Progress);
		activationTime = Time.time;

		if (Icon != null) {
			Icon.sprite = Achievement.Icon;
		}

		DynamicText.Require();
		DynamicText.SetDynamic("Title", achievement.Title);
		DynamicText.SetDynamic("Description", achievement.GetDescription(Level - 1));
		DynamicText.Push();

		gameObject.SetActive(true);

		Singleton<Scene>.Instance.TimeQuality.RequireFrame();
		RectTransform rt = (RectTransform)transform;
		// The pivot starts at y 0 so the first frame shows the banner before its slide-in.
		rt.pivot = rt.pivot.OY(0f);

		AudioSourceRandomizerExt.PlayOrNull(Singleton<Scene>.Instance.AudioManager.Achievement);

		Singleton<Scene>.Instance.AudioManager.BeginSilence(3f, 1f, 2f);
	}


	public void OnEnable()
	{
		busy = new Scene.Busy(Scene.BusyId_Achievement);
	}

	public void OnDisable()
	{
		busy.Dispose();
	}

	public void Update()
	{
		if (TimeSinceActivation >= Duration) {
			activationTime = -100f;
			gameObject.SetActive(false);
		} else {
			Singleton<Scene>.Instance.TimeQuality.RequireFrame();
		}
	}

	public void LateUpdate()
	{
		float t = TimeSinceActivation;

		RectTransform rt = (RectTransform)transform;
		Vector2 p = rt.pivot;
		// Pivot y rises from 0 to 1 with a back-out ease over the first 0.3 seconds, then falls
		// back to 0 with a power-in ease from 4.5 to 5 seconds; at t 4.75 the outro input is 0.5.
		p.y = Easing.PowerIn(
			Easing.BackOut(0f, 1f, 0.2f, Mathf.InverseLerp(0f, 0.3f, t)),
			0f, 4, Mathf.InverseLerp(-0.5f, 0f, t - Duration));
		rt.pivot = p;

		// Stars are created lazily, one for each achievement value, and kept for later showings.
		while (stars.Count < Achievement.Values.Length) {
			var item = UnityExt.Instantiate(StarPrefab, StarPrefab.transform.parent, true, true);
			stars.Add(item);
		}

		int level = Level - 1;

		starGlow.transform.position = stars[level].transform.position;
		// The glow is visible only while t is strictly between 1.5 and 2 seconds; across that span
		// it grows from scale 1 to 2, turns from -60 to 0 degrees and fades out.
		var glow_t = Mathf.InverseLerp(1.5f, 2f, t);
		starGlow.gameObject.SetActive(glow_t > 0f && glow_t < 1f);
		starGlow.transform.localScale = Vector3.one * Easing.PowerOut(1f, 2f, 2f, glow_t);
		starGlow.transform.localRotation = Quaternion.AngleAxis(Easing.PowerOut(-60, 0f, 4f, glow_t), Vector3.forward);
		starGlow.color = starGlow.color.SetA(1 - glow_t);

		for (int i = 0; i < stars.Count; i++) {
			var star = stars[i];
			star.color = i > level ? Star_EmtpyC : Star_FilledC;
			if (i == level) {
				var bling_t = Mathf.InverseLerp(1f, 2f, t);
				star.color = Star_Filling.Evaluate(bling_t);
				star.transform.localRotation = Quaternion.AngleAxis(Easing.PowerInOut(0f, 360, 3f, bling_t), Vector3.forward);
			}
		}

		// True only on the frame in which t crosses 1.3 seconds, so the sound plays once per
		// showing.
		if (t - Time.deltaTime < 1.3f && t >= 1.3f) {
			AudioSourceRandomizerExt.PlayOrNull(Singleton<Scene>.Instance.AudioManager.AchievementBling);
		}
	}


	public void ClickOpen()
	{
		// Moves the start back so at least 4.7 seconds have elapsed, jumping straight into the
		// last 0.3 seconds of the slide-out; Min keeps it from moving a banner already further
		// along.
		activationTime = Mathf.Min(activationTime, Time.time - (Duration - 0.3f));
		Singleton<Game>.Instance.GameUI.AchievementsUI.NavigateToSelf();
	}
}
