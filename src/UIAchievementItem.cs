/*
 * Draws one row of the achievement list: a star per level, a progress slider toward the next star,
 * and one wobbling diamond per unclaimed reward. The instance itself serves as the template:
 * Initialise hides the star and diamond prefabs, and Create clones the row under the same parent.
 * LateUpdate rebuilds the display every frame from the Achievement, and Claim collects the rewards
 * and starts a short fade-in of the stars.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIAchievementItem : MonoBehaviour, IUIItem<UIAchievementItem, Achievement>
{
	public DynamicTextSet		DynamicText;
	public Color				StarEmpty = Color.black * 0.5f;
	public Color				StarFilled = Color.white;
	public Image				StarPrefab;
	public Slider				SLD_StarProg;
	public AudioSourceRandomizer Sound_Claim;
	public RectTransform		DiamondPrefab;

	private List<Image>			stars = new List<Image>();

	/// <summary>
	/// Starting at -10 makes TimeSinceClaim large, so the stars are fully opaque and the slider
	/// shows before any claim.
	/// </summary>
	private float				claimTime = -10f;
	public float				TimeSinceClaim { get { return Time.time - claimTime; } }
	private List<RectTransform> diamonds = new List<RectTransform>();


	public Achievement Item { get; private set; }

	public void Initialise(Achievement item)
	{
		Item = item;
		StarPrefab.gameObject.SetActive(false);
		DiamondPrefab.gameObject.SetActive(false);
		DynamicText.Initialise();
	}

	public UIAchievementItem Create()
	{
		return UnityExt.Instantiate(this, transform.parent, true, true);
	}

	public void LateUpdate()
	{
		int claimed = Item.GetCurrentLevel(), claim = Item.GetUnclaimed();
		if (claim > 0)
		{
			// While any reward is unclaimed, the shown level lags by one: level 3 with 2 unclaimed
			// shows 2 filled stars.
			claimed = Mathf.Max(0, claimed - 1);
		}

		DynamicText.SetDynamic("Name", Item.Title);
		DynamicText.SetDynamic("Description", Item.GetDescription(Mathf.Min(Item.Values.Length - 1, claimed)));
		DynamicText.SetDynamic("Percent", (100f * Item.Progress).ToString("0") + "%");
		DynamicText.Push();

		int count = Item.Values.Length;
		while (stars.Count < count)
		{
			stars.Add(UnityExt.Instantiate(StarPrefab, StarPrefab.transform.parent, true, true));
		}

		for (int i = 0; i < stars.Count; i++)
		{
			var star = stars[i];
			// After a claim, every star's alpha runs from 0 to 1 between 1.0 and 1.5 seconds.
			star.color = ColorExt.SetA(claimed <= i ? StarEmpty : StarFilled, Mathf.InverseLerp(1.0f, 1.5f, TimeSinceClaim));
		}

		// The slider shows the fractional part toward the next star: Progress 2.4 with 2 claimed
		// gives 0.4. It is hidden while rewards wait or within a second of a claim.
		SLD_StarProg.value = (Item.IsComplete) ? 1f : Item.Progress - (claimed);
		SLD_StarProg.gameObject.SetActive(claim <= 0 && TimeSinceClaim > 1.0f);

		while (diamonds.Count < claim)
		{
			diamonds.Add(UnityExt.Instantiate(DiamondPrefab, DiamondPrefab.transform.parent, true, true));
		}

		// Diamonds are added or removed from the end so their count always matches the unclaimed
		// count.
		while (diamonds.Count > claim)
		{
			DestroyEnd(diamonds);
		}

		for (int i = 0; i < diamonds.Count; i++)
		{
			var diamond = diamonds[i];
			// The index offsets the phase of both sine waves, so neighbouring diamonds wobble out
			// of step.
			diamond.localRotation = Quaternion.AngleAxis(15 * Mathf.Sin(Time.time * 0.7f + i * 2), Vector3.forward) * Quaternion.AngleAxis(15 * Mathf.Sin(Time.time * 0.4f + i * 3), Vector3.right);
		}
	}


	private void DestroyEnd<T>(List<T> items) where T : Component
	{
		var item = items[items.Count - 1];
		Destroy(item.gameObject);
		items.RemoveAt(items.Count - 1);
	}

	public void Claim()
	{
		// The reward is Claimable multiplied by the count Item.Claim returns; zero or less means
		// nothing was claimed.
		var max = Item.Claim();
		if (max <= 0)
		{
			return;
		}

		var game = Singleton<Game>.Instance;
		var delivery = new Game.ResourceDelivery(Item.Claimable * max, 1f, 0f);
		game.Deliver(delivery.MakeAnimated(1f, -1f).SetSource(DiamondPrefab.transform.parent), true);

		claimTime = Time.time;
		AudioSourceRandomizerExt.PlayOrNull(Sound_Claim);
	}
}
