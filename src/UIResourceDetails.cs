/*
 * Shows a popup that splits standard income into rank, alchemy, tavern and other multipliers,
 * rebuilding the text every frame while active. The sign of showTime holds visibility: positive is
 * the show time, negative the hide time, and zero means never shown. After Hide the popup shrinks
 * over 0.1 s, and Update deactivates it once 0.2 s have passed.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIResourceDetails : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public DynamicTextSet DynamicText;

	private float showTime;

	private List<TechItem> items = new List<TechItem>();

	public bool IsVisible {
		get { return showTime > 0.0f; }
	}

	public float TimeSinceShow {
		// Abs lets hide times count as well. Zero yields MaxValue, so a never-shown popup reads as
		// long hidden.
		get { return showTime != 0.0f ? Time.time - Mathf.Abs(showTime) : float.MaxValue; }
	}

	public void Awake() {
		this.DynamicText.Initialise();
	}

	public void Update() {
		if ( !IsVisible && TimeSinceShow > 0.2f ) {
			gameObject.SetActive(false);
			return;
		}
		float fRank = 1.0f;
		float fAlchemy = 1.0f;
		float fTavern = 1.0f;
		float fOther = 1.0f;

		Game game = Singleton<Game>.Instance;

		game.Technology.GetItems(true, this.items);
		Upgrade.StateData applied = Upgrade.StateData.Identity;
		fRank *= game.Rank.ApplyUpgrades(applied).StandardIncomeFactor;
		fAlchemy *= game.Technology.Laboratory.Items[2].Factor;

		for ( int i = 0; i < items.Count; i++ ) {
			TechItem item = items[i];

			Upgrade.StateData state = Upgrade.StateData.Identity;
			state = item.Apply(state, 1000000);

			if ( item.MaskId != 4 ) {
				fOther *= state.StandardIncomeFactor;
			} else {
				fTavern *= state.StandardIncomeFactor;
			}
		}
		items.Clear();

		// Other is whatever share of the total factor the three named factors don't explain. For
		// example, a total of 6 with rank 2, alchemy 1.5 and tavern 1 gives 2.
		fOther = game.Technology.State.StandardIncomeFactor / (fRank * fAlchemy * fTavern);

		string res_name = game.GetResource(Currency.Standard).Name;
		// The two known English resource names get Chinese display text; any other name is logged
		// and shown unchanged.
		if(res_name.Equals("Scraps"))
		{
			res_name = "碎片";
        }
		else if(res_name.Equals("Gems"))
        {
			res_name = "宝石";
        }
		else
        {
			Debug.LogWarning("UIResourceDetails---update--res_name = " + res_name);
        }

		DynamicText.SetDynamic("Name", res_name);
		DynamicText.SetDynamic("Base", UIGame.StringifyValue(game.EstimateIncomePerSecond_Base(), false) + "/s");
		DynamicText.SetDynamic("Rank", StringifyPercentage(fRank));
		DynamicText.SetDynamic("Alch", StringifyPercentage(fAlchemy));
		DynamicText.SetDynamic("Tav", StringifyPercentage(fTavern));
		DynamicText.SetDynamic("Oth", StringifyPercentage(fOther));
		DynamicText.SetDynamic("Total", UIGame.StringifyValue(game.EstimateIncomePerSecond(), false) + "/s");
		DynamicText.Push();

		transform.localScale = Vector3.one * (IsVisible ? Easing.BubbleEase(0.6f, 1.0f, 1.0f, 3.0f, Mathf.InverseLerp(0.0f, 0.5f, TimeSinceShow)) : Easing.PowerIn(1.0f, 0.0f, 2.0f, Mathf.InverseLerp(0.0f, 0.1f, TimeSinceShow)));
	}

	/// <summary>
	/// At 9.8 or above this shows a multiplier; otherwise it shows the change as a rounded percent.
	/// For example, 1.25 gives +25%, 0.8 gives -20%, and exactly 1 gives --.
	/// </summary>
	private string StringifyPercentage(float factor) {
		if ( factor >= 9.8f ) { // means x10 and higher
			return "x" + UIGame.StringifyValue(factor, false);
		}
		string percent = ((factor * 100.0f) - 100).ToString("0");
		return factor < 1.0f ? percent + "%" :
			(factor != 1.0f ? ("+" + percent + "%") : "--");
	}

	public void Toggle() {
		if ( IsVisible ) {
			Hide();
		} else {
			Show();
		}
	}

	public void Show() {
		showTime = Time.time;
		gameObject.SetActive(true);
	}

	public void Hide() {
		showTime = -Time.time;
	}

	public void HideOrNot() {
		// Requests within 0.3 s of showing are ignored.
		if ( IsVisible && TimeSinceShow > 0.3f ) {
			Hide();
		}
	}
	public void OnPointerDown(PointerEventData eventData) {
	}

	public void OnPointerUp(PointerEventData eventData) {
		Hide();
	}

}
