/*
 * Fills the achievements tab with one row per game achievement each time it opens, and opens the
 * Google Play Games achievements view, logging in first if needed.
 */
using UnityEngine;
using System.Collections.Generic;


public class UIAchievements : UITab
{
	public UIAchievementItem		ItemPrefab;

	private List<UIAchievementItem>	items = new List<UIAchievementItem>();


	public override void Activate()
	{
		base.Activate();
		UIListItems.RefreshList<UIAchievementItem, Achievement>(items, Singleton<Game>.Instance.Achievements.Achievements, ItemPrefab, null);
	}

	public void OpenAchievements()
	{
		if (!GPGames.Instance.IsLoggedIn)
		{
			// The view is shown only if the login callback reports success.
			GPGames.Instance.Login(false, (result) => {
				if (result)
				{
					GPGames.Instance.ShowAchievementsUI();
				}
			});
		}
		else
		{
			GPGames.Instance.ShowAchievementsUI();
		}
	}
}
