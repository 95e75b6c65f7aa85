/*
 * Laboratory upgrades applied on top of the technology state. Each of three items holds a
 * multiplier that starts at 1. ApplyUpgrades folds these into the box interval, the idle collect
 * duration and the standard income, plus the prestige factor. Laboratory_LevelUpgrade changes one
 * factor and moves the level, which cycles through the items, and Laboratory_ResetUpgrade sets
 * every factor back to 1. Serialize handles the level, benefit level and the three factors, and
 * also runs with a null tree.
 */
using UnityEngine;

public class TechGLab : Technology
{
    [System.NonSerialized]
    public LaboratoryData Laboratory = new LaboratoryData();

    public class LaboratoryData
    {
        [System.Serializable]
        public struct LaboratoryItemData
        {
            public string Name;
            public string Description;

            public float Factor;

            public LaboratoryItemData(string name, string desc, float factor = 1f)
            {
                Name = name;
                Description = desc;
                Factor = factor;
            }
        }

        public int Level;
        public int BenefitLevel;

        public LaboratoryItemData[] Items;

        public LaboratoryData()
        {
            Items = new LaboratoryItemData[]
            {
                new LaboratoryItemData("箱子交付", "箱子交付速度快{{Value}}%.", 1f),
                new LaboratoryItemData("空闲收集", "E在您离开{{Value}}% 时赚取收入.", 1f),
                new LaboratoryItemData("战斗收入", "将您从战斗中获得的碎片提高{{Value}}%", 1f),
            }; 
        }

        /// <summary>
        /// Sum of the bonuses above the base of 1 per item. Factors 1.2, 1 and 1.1 give 0.3.
        /// </summary>
        public float Total { get { return Items[0].Factor + Items[1].Factor + Items[2].Factor - 3f; } }
    }
    
    public void Start()
    {
        if (GPGames.Instance != null)
        {
            GPGames.Instance.WhenLogIn(GPGames_PushState);
        }
    }
    
    protected override Upgrade.StateData ApplyUpgrades(System.Collections.Generic.List<Upgrade> upgrades, Upgrade.StateData state)
    {
        state = base.ApplyUpgrades(upgrades, state);
        // Dividing makes a larger factor shorten the interval: factor 1.25 leaves 80% of the base.
        state.BoxInterval = state.BoxInterval / Laboratory.Items[0].Factor;
        state.IdleCollectDuration = state.IdleCollectDuration * Laboratory.Items[1].Factor;
        state.StandardIncomeFactor = state.StandardIncomeFactor * Laboratory.Items[2].Factor;

        // Prestige changes income as well.
        state.StandardIncomeFactor = state.StandardIncomeFactor * Game.Stats.PrestigeFactor;

        return state;
    }
	
    public int Laboratory_GetUpgradeId(int level = -1)
    {
        if (level == -1) { level = Laboratory.Level; }
        // The level picks the item in turn. Level 4 with 3 items selects item 1.
        return level % Laboratory.Items.Length;
    }

    public float Laboratory_GetUpgradePercentage(int modeId, int upgradeId = -1)
    {
        if (upgradeId < 0)  { upgradeId = Laboratory_GetUpgradeId(); }

        switch(modeId)
        {
            case 0:
                return (Laboratory.Items[upgradeId].Factor > 1.05f ? -0.1f : 0f);

            case 1:
                // The added 0.1 is applied before rounding. AlchemyPower 1 gives round(5.1)=5, so
                // 0.05; mode 2 gives 0.30.
                return Mathf.Round(5f * Game.Technology.State.AlchemyPower + 0.1f) / 100f;

            case 2:
                return Mathf.Round(30f * Game.Technology.State.AlchemyPower + 0.1f) / 100f;

            default:
                return -1f;
        }
    }

    public void Laboratory_LevelBenefit()
    {
        Laboratory.BenefitLevel = Mathf.Clamp(Laboratory.BenefitLevel + 1, 0, byte.MaxValue);
    }

    public void Laboratory_LevelUpgrade(int upgradeId, float amount)
    {
        if (upgradeId < 0)  { upgradeId = Laboratory_GetUpgradeId(); }

        // A negative amount lowers the level by one, and any other amount raises it. The clamp
        // keeps the level within the byte that Serialize stores.
        Laboratory.Level = Mathf.Clamp(Laboratory.Level + (amount < 0 ? -1 : 1), 0, byte.MaxValue);
        Laboratory.Items[upgradeId].Factor += amount;
        NotifyUpgradesChanged();

        GPGames_PushState();
        Singleton<Scene>.Instance.NotifySaveAction();
    }
    
    public void Laboratory_ResetUpgrade()
    {
        Laboratory.Level = 0;
        for (int i = 0; i < Laboratory.Items.Length; i++)
        {
            Laboratory.Items[i].Factor = 1f;
        }
        NotifyUpgradesChanged();
    }

    // Private
    void GPGames_PushState(bool isLoggedIn = true)
    {
    }

    public static void Serialize(Serializer serializer, TechnologyGame tree)
    {
        LaboratoryData data = (tree != null) ? tree.Laboratory : null;

        // The returned value is written back, so data takes the stored level. With null data a
        // zero goes through the stream instead.
        byte levelValue = serializer.SerializeInline((byte)Mathf.Clamp(data != null ? data.Level : 0, 0, byte.MaxValue));
        if(data != null) { data.Level = levelValue; }

        byte benefitLevelValue = serializer.SerializeInline((byte)Mathf.Clamp(data != null ? data.BenefitLevel : 0, 0, byte.MaxValue));
        if (data != null) { data.BenefitLevel = benefitLevelValue; }

        // A fixed three factors, in item order. The order must stay the same for reading and
        // writing.
        for (int i = 0; i < 3; i++)
        {
            float itemValue = (data != null ? data.Items[i].Factor : 0);
            serializer.SerializeMQ(ref itemValue);
            if(data != null) { data.Items[i].Factor = itemValue; }
        }
    }
}
