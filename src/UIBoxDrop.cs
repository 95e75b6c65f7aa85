using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slides a crate icon across the bar in step with the first stage's box spawner timer.
/// </summary>
public class UIBoxDrop : MonoBehaviour
{
	//==========[ INSPECTOR VARIABLES ]==========
	public Image IMG_Crate;
	public AnimationCurve Curve1, Curve2;

	/// <summary>
	/// The last 3% of each cycle is used for shrinking the crate; the first 97% for movement.
	/// </summary>
	private const float EndTime = 0.97f;

	//==========[ METHODS ]==========
	/// <summary>
	/// Updates the graphic.
	/// </summary>
	public void LateUpdate()
	{
		// Getting the spawner.
		var earth = Singleton<Game>.Instance.Earth;
		// The first stage of Earth must exist, and it must have a BoxSpawner.
		var spawner = earth.Stages[0].BoxSpawner;

		//==========
		// Computing variables.
		float time = Mathf.Repeat(Mathf.Clamp01(spawner.TimeSinceSpawn / spawner.Interval) - 0.8f * (1.0f - EndTime), 1.0f);
		// Shifted back by 0.024 so the shrink finishes slightly after the spawn, wrapping back to
		// 1.
		float completion = Mathf.InverseLerp(0, EndTime, time);
		// Picks one of three lanes between the two curves: 0.15, about 0.38 or about 0.62.
		float progress = 0.7f * (spawner.SpawnCountRand % 3) / 3f + 0.15f;

		// Evaluating animation curves.
		float xPos = Mathf.Lerp(this.Curve1.Evaluate(completion), this.Curve2.Evaluate(completion), progress);

		// Animating the crate.
		var t = IMG_Crate.rectTransform;
		// Equal min and max anchors pin the crate to a point at that fraction of the parent width.
		t.anchorMin = t.anchorMax = new Vector2(xPos, 0.5f);
		t.localScale = Vector3.one * Easing.PowerIn(1, 0f, 1.5f, Mathf.InverseLerp(EndTime, 1.0f, time));
	}

	/// <summary>
	/// Sets whether the UI element is active or not.
	/// </summary>
	public void SetActive(bool enable)
	{
		// Enabling the graphic.
		IMG_Crate.gameObject.SetActive(enable);

		// Disabling the script when possible.
		this.enabled = enable;
	}
}
