/*
 * Keeps one achievement's tiered progress as a float. The whole part is the number of tiers
 * reached, up to Values.Length, and the fraction is progress toward the next tier. Claim pays out
 * the gems earned by the tiers reached, minus those already claimed. SetProgress pushes percentage
 * progress to the games platform while logged in.
 */
using UnityEngine;

public class Achievement : MonoBehaviour
{
    public	string	Title;
    public	string	Description;
    public	Sprite	Icon;
    public	string	PlatformIdAndroid;
	public	bool	Hidden;

	[Header("Achievement")]
	public GameStats.StatTypes	StatType;
	public GameStats.StatScopes StatScope;
	public float[]				Values;
	public ResourceSet			Claimable = new ResourceSet(Currency.Premium, 1);

	public float	Progress	{ get; private set; }
	public int		Claimed		{ get; private set; }

	public bool IsComplete { get { return Progress >= Values.Length; } }

	
	public string GetDescription(int levelId)
	{
		return TechItem.SetValue(Description, new TechItem.ValueData { Value = Values[levelId] });
	}

    public void PushToPlatform()
    {
		var progress = Progress / Values.Length;
		progress = Mathf.FloorToInt(100 * progress);
		
		// Nothing below 2% is sent to the platform.
		if (progress < 2)
			return;

        GPGames.Instance.SetAchievementProgress(PlatformIdAndroid, progress);
    }
    
    public int GetCurrentLevel()
    {
		return Mathf.FloorToInt(Progress);
    }
    
	public int GetGemTotal()
	{
		var counter = GetCurrentLevel();
		// Tier n is worth n gems, so level 3 totals 1+2+3 = 6.
		return counter * (counter + 1) / 2;
	}
    
    public void SetProgress(float value)
	{
        // Progress is compared in 2% steps: 0.37 of 3 tiers is 12.33%, which floors to step 12,
        // and a push happens only when the step rises.
        var prevPercent = Mathf.FloorToInt(100 * Progress / Values.Length / 2) * 2;
		Progress = value;
        var nextPercent = Mathf.FloorToInt(100 * Progress / Values.Length / 2) * 2;
		
		if (nextPercent > prevPercent && GPGames._IsLoggedIn)
			PushToPlatform();
	}
	
	public int GetUnclaimed()
	{
		return GetGemTotal() - Claimed;
	}

	public int Claim()
	{
		var gems = GetGemTotal();
		var delta = gems - Claimed;
		
		if (delta > 0)
		{
			Claimed += delta;	
			return delta;
		}

		return 0;
	}

	public void _SerializerSet(float progress, byte claimed)
	{
		Progress	= progress;
		Claimed		= claimed;
	}
}
