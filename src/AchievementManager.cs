/*
 * Each frame, recomputes every achievement's progress from game stats and queues achievements that
 * reach a new tier. The queue is shown one entry at a time in the achievement bar during
 * LateUpdate. Once login succeeds, a scene load item pushes all progress to the platform.
 * Serialize writes or reads progress and claims as bytes, leaving off trailing achievements with
 * almost no progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    public Achievement[] Achievements;

    /// <summary>
    /// Held while the bar is announcing; disposed when nothing is queued, the bar is already
    /// active, or the bar is missing.
    /// </summary>
    Scene.Busy beginBusy;
    List<Achievement> newAchievements = new List<Achievement>();

    public void Start()
    {
        Singleton<Scene>.Instance.AddLoadItem(Init1);
    }

    private void Init1()
    {
        GPGames.Instance.WhenLogIn(result => 
		{
			if (result)
				PushAchievements();
		});
    }

    public int GetStarCount()
    {
        var total = 0;

        for (var i = 0; i < Achievements.Length; i++)
            total += Mathf.FloorToInt(Achievements[i].Progress);

        return total;
    }

    public int GetTotalStarCount()
    {
        var total = 0;

        for (var i = 0; i < Achievements.Length; i++)
            total += Achievements[i].Values.Length;

        return total;
    }


    public void Update()
	{
        UpdateAchievements();
    }

    public void LateUpdate()
    {
        var page = Singleton<Game>.Instance.GameUI.AchievementsUI;
        var tab = Singleton<Game>.Instance.GameUI.AchievementBarUI;

        // When the achievements page is open, pending announcements are dropped.
        if (page != null && page.IsActive)
            newAchievements.Clear();

        // Hidden achievements are never announced; they are removed from the front so the next one
        // shown is visible.
        while (newAchievements.Count > 0 && newAchievements[0].Hidden)
            newAchievements.RemoveAt(0);
        
        if (tab != null && newAchievements.Count > 0 && !tab.Activated)
        {
			// The busy token is created once and reused. The bar is shown only when the token
			// reports active; otherwise the queue is kept and retried next frame.
			if (!beginBusy.IsValid)
                beginBusy = new Scene.Busy(Scene.BusyId_AchievementBegin);
			
			if (beginBusy.IsActive)
			{
                tab.Show(newAchievements[0]);
                newAchievements.RemoveAt(0);
            }
        }
        else
			beginBusy.Dispose();
    }

    private void UpdateAchievements()
    {
		for (var i=0;i<Achievements.Length;i++)
		{
			var a = Achievements[i];

			var value = -1.0d;

			var game = Singleton<Game>.Instance;
			value = game.Stats.GetStat(a.StatType, a.StatScope);
			
			if (value != -1.0d)
			{
				// Maps the stat onto tiers. With Values {10, 50}, a stat of 30 is first below tier
				// 50, giving 1 + (30-10)/40 = 1.5. At or above the last value, no tier matches and
				// progress stays at Values.Length.
				float progress = a.Values.Length;
				
				for (var t=0;t<a.Values.Length;t++)
				{
					var prevTier = t > 0 ? a.Values[t - 1] : 0;
					var tier = a.Values[t];
					
					if (value < tier)
					{
						progress = t + Mathf.Clamp01((float)((value - prevTier) / (tier - prevTier)));
						break;
					}
				}
				
				// Progress only rises here, so a falling stat never lowers an achievement.
				if (progress > a.Progress)
				{
                    // Crossing a whole tier sends the analytics event and queues the achievement,
                    // at most once per queue.
                    var newLevel = (Mathf.FloorToInt(progress) > Mathf.FloorToInt(a.Progress));
                    a.SetProgress(progress);

                    #region stats

					if (newLevel)
					{
                        var eventName = "achievement";
                        var args = new Dictionary<string, object>
                        {
                            { "name", a.name },
                            { "lvl", a.GetCurrentLevel() },
                        };

                        Game.AnalyticEvent(eventName, args);


                        if (!newAchievements.Contains(a))
                            newAchievements.Add(a);
					}

                    #endregion
				}
			}
        }
	}

    private void PushAchievements()
    {
        for (var i = 0; i < Achievements.Length; i++)
        {
            var a = Achievements[i];
            a.PushToPlatform();
        }
    }

    public void NotifyLoad()
    {
        UpdateAchievements();
    }

    public static void Serialize(Serializer serializer, AchievementManager achievements)
    {
        {
            var numAchievements = (short)0;

            if (achievements != null)
            {
                for (var i = 0; i < achievements.Achievements.Length; i++)
                {
                    // Progress is stored as Progress*25 truncated to a byte, so 2.37 tiers is
                    // written as 59 and read back as 2.36. The count written is one past the last
                    // achievement at 0.04 or more, so trailing ones below that are omitted.
                    if (achievements.Achievements[i].Progress >= 4 * 0.01f)
                        numAchievements = (short)(i + 1);
                }
            }

            serializer.Serialize(ref numAchievements);

            for (var i = 0; i < numAchievements; i++)
            {
                // With no manager, the bytes are still read or written, so the stream stays
                // aligned.
                var achievement = achievements != null ? achievements.Achievements[i] : null;
                var progress = achievement != null && serializer.IsWriting ? (byte)Mathf.Clamp(achievement.Progress * 25, 0, 255) : (byte)0;
                var claimed = achievement != null ? (byte)achievement.Claimed : (byte)0;

                serializer.Serialize(ref progress);
                serializer.Serialize(ref claimed);

                if (achievement != null && serializer.IsReading)
                    achievement._SerializerSet(progress / 25.0f, claimed);
            }
        }
    }
}
