/*
 * Shows one code entry: the code text, the reward it grants and a share button whose colour cycles
 * over time. Initialise looks the code up in TechnologyGame.Cheats and hides the icon and share
 * button when no match is found; ClickShare builds a share message and falls back to an in-game
 * message box.
 */
using UnityEngine;
using UnityEngine.UI;


public class UICodeItem : MonoBehaviour, IUIItem<UICodeItem, string>
{
	public Button						BTN_Share;
	public Image						IMG_ShareButton;
	public Image						IMG_Icon;
	public Gradient						COL_Share;
	public DynamicTextSet				DynamicText;


	public string						Item  {  get;  private set;  }
	

	public UICodeItem Create()
	{
		return UnityExt.Instantiate(this, transform.parent, true, true);
	}

	public void Initialise(string item)
	{
		Item = item;

		var		index = TechnologyGame.GetCheatIndex(item);
		// GetCheatIndex returns a negative index when the code is not in the list.
		var		valid = index >= 0;

		IMG_Icon.gameObject.SetActive(valid);
		IMG_ShareButton.gameObject.SetActive(valid);
		BTN_Share.interactable = valid;

		var		meta = valid ? TechnologyGame.Cheats[index] : default(TechnologyGame.CheatItem);
		IMG_Icon.sprite = Singleton<Game>.Instance.GetResourceIcon(meta.Income);

		gameObject.SetActive(true);

		DynamicText.Require();
		DynamicText.SetDynamic("Code", Item);
		DynamicText.SetDynamic("Amount", !valid ? string.Empty : UIGame.StringifyValue(meta.Income.Amount, false));
		DynamicText.Push();
	}


	public void LateUpdate()
	{
		// The gradient loops every 2 seconds, offset by the item's x position, so entries 7.5
		// units apart are half a cycle out of step; the added 10 keeps the value positive for
		// moderate negative offsets.
		IMG_ShareButton.color = COL_Share.Evaluate((Time.time / 2f + 10f - transform.position.x / 15f) % 1f);
	}

	public void ClickShare()
	{
		int index = TechnologyGame.GetCheatIndex(Item);

		TechnologyGame.CheatItem meta = index >= 0 ? TechnologyGame.Cheats[index] : default(TechnologyGame.CheatItem);
		var		text = "Use code " + Item + " for " + meta.Income.ToString() + "! https://app.example/download";

		// If the platform share returns false, the same text is shown in a message box instead.
		if (!AndroidShare.ShareText("Castle Fusion", text, null))
		{
			Singleton<Game>.Instance.ShowMessage("Share Code", text, null, null, "OK");
		}
	}
}
