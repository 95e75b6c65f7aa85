using UnityEngine;
using Debug = Debug2;
using System.Collections.Generic;

public class StageExtras : MonoBehaviour
{
	public Transform SaleSign;

	private List<TechItem> items = new List<TechItem>();
	
	public void OnEnable()
	{
		var game = Game.Instance;
		
		// The item list is refreshed on every enable.
		game.Technology.GetItems(true, items);
	}

	public void Update()
	{
		var game = Game.Instance;

		if (SaleSign != null)
		{
			int activeCount = 0;
			
			// The sale sign is shown only after the tutorial has finished, and only when any
			// tech item has an active bonus.
			if (game.Coordinator.HasPassed(Coordinator.TutorialFinishId))
			{
				for (int i = 0; i < items.Count; i++)
				{
					var item = items[i];
					var data = item.GetLevelData();
					var bonusData = data.Bonus.GetBonusData();

					if (bonusData.IsActive) activeCount++;
				}	
			}
			
			SaleSign.gameObject.SetActive(activeCount > 0);
		}
	}
}
