/*
 * Turns multi-line text commands of the form name[item].property operator value into game effects.
 * SplitCommand breaks each line into parts. Activate runs ImpulseCommands once against the live
 * Game, delivering resource changes or sending messages. Apply runs Commands over a StateData
 * value and returns the changed copy. GetMeta and GuessAmount read both texts without changing
 * anything and report the first stat or currency line they find.
 */
using System;
using System.Globalization;
using UnityEngine;

public class Upgrade : MonoBehaviour
{
    public string Name;
    public string Description;

    public Sprite Icon;

    /// <summary>
    /// One command per line; Activate runs these against the live game.
    /// </summary>
    [Multiline]
    public string ImpulseCommands;
    /// <summary>
    /// One command per line; Apply runs these over a StateData value, and GuessAmount and GetMeta
    /// read them after ImpulseCommands.
    /// </summary>
    [Multiline]
    public string Commands;

    /// <summary>
    /// "\r\n" comes first so a Windows line ending is matched as one separator instead of leaving a
    /// stray '\r' at the end of a line.
    /// </summary>
    public static readonly string[] NewLines = new string[] { "\r\n", "\n" };

    /// <summary>
    /// True when ImpulseCommands has any text, even if it is only line breaks.
    /// </summary>
    public bool GetIsImpulse()
    {
        return !string.IsNullOrEmpty(ImpulseCommands);
    }

    /// <summary>
    /// Format: cmd[itm].property operator value
    /// </summary>
    private static void SplitCommand(string command, out string cmd, out string cmdItm, out string cmdProp, out string op, out string value)
    {
        // The first run of '+', '=', '-', '*', '/', '>' is the operator. With no operator, cmd is the
        // whole line and op and value are empty, so ApplyModifier throws on the empty op.
        int opStart = 0;
        for (; opStart < command.Length; opStart++)
        {
            if (IsOp(command[opStart]))
            {
                break;
            }
        }
        int opEnd = opStart;
        for (; opEnd < command.Length; opEnd++)
        {
            if (!IsOp(command[opEnd]))
            {
                break;
            }
        }
        // Example: "Foo[2].Bar*=1.5" gives op "*=", value "1.5" and cmd "Foo[2].Bar", which the
        // two Split calls reduce to cmd "Foo", cmdProp "Bar" and cmdItm "2".
        cmd = command.Substring(0, opStart);
        op = command.Substring(opStart, opEnd - opStart);
        value = command.Substring(opEnd);
        // The dot split runs before the bracket split, so cmdProp is all the text after the first
        // dot.
        Split('.', ref cmd, out cmdProp);
        Split('[', ref cmd, out cmdItm);
        if (cmdItm.EndsWith("]"))
        {
            cmdItm = cmdItm.Substring(0, cmdItm.Length - 1);
        }
    }

    /// <summary>
    /// Cuts left at the first d, putting the text after it in right. Without d, left is unchanged
    /// and right is empty, never null.
    /// </summary>
    private static void Split(char d, ref string left, out string right)
    {
        int idx = left.IndexOf(d);
        right = string.Empty;
        if (idx >= 0)
        {
            right = left.Substring(idx+1);
            left = left.Substring(0, idx);
        }
    }

    private void NotifyError(string command)
    {
        Debug.LogError("Not implemented " + command);
    }

    /// <summary>
    /// Operator "&gt;=" keeps the larger of the current and parsed value and ignores the
    /// multiplier. Values are read with a dot as the decimal mark, on any device.
    /// </summary>
    private static void ApplyModifier(ref float variable, string op, string value, float multiplier = 1)
    {
        // "=" also ignores the multiplier. "+=" and "-=" scale the parsed amount directly, while
        // "*=" and "/=" pass it through MulM. Example: variable 10 with "*=1.5" and multiplier 2
        // gives MulM 2 and result 20. An unknown operator throws NotSupportedException, and an
        // unparsable value throws FormatException.
        switch (op)
        {                  
            case "=": variable = float.Parse(value, CultureInfo.InvariantCulture); break;
            case "+=": variable += float.Parse(value, CultureInfo.InvariantCulture) * multiplier; break;
            case "-=": variable -= float.Parse(value, CultureInfo.InvariantCulture) * multiplier; break;
            case "*=": variable *= MulM(float.Parse(value, CultureInfo.InvariantCulture), multiplier); break;
            case "/=": variable /= MulM(float.Parse(value, CultureInfo.InvariantCulture), multiplier); break;
            case ">=": variable = Mathf.Max(variable, float.Parse(value, CultureInfo.InvariantCulture)); break;
            default: throw new NotSupportedException(op);
        }
    }

    private static void ApplyModifier(ref int variable, string op, string value, float multiplier = 1)
    {
        // The value is parsed before the operator is checked, so a bad value fails even when the
        // operator is unknown.
        int intValue = int.Parse(value);
        switch (op)
        {
            case "=": variable = intValue; break;
            // Example: "+=4" with multiplier 1.3 adds RoundToInt(5.2) = 5.
            case "+=": variable += Mul(intValue, multiplier); break;
            case "-=": variable -= Mul(intValue, multiplier); break;
            // Example: "*=3" with multiplier 1.5 gives MulM 1 + RoundToInt(3) = 4, so the variable
            // is multiplied by 4.
            case "*=": variable *= MulM(intValue, multiplier); break;
            // Integer division truncates, so 10 with "/=4" leaves 2. "/=0" with multiplier 1 makes
            // MulM return 0, and the division then throws DivideByZeroException.
            case "/=": variable /= MulM(intValue, multiplier); break;
            case ">=": variable = Mathf.Max(variable, intValue); break;
            default: throw new NotSupportedException(op);
        }
    }

    /// <summary>
    /// Scales the factor's distance from 1, not the factor itself. Example: 1.2 with multiplier 0.5
    /// gives 1.1. A multiplier of 0 yields 1, so the variable is left unchanged.
    /// </summary>
    private static float MulM(float fvalue, float multiplier)
    {
         if (multiplier != 1)
         {
            fvalue = 1 + (fvalue-1) * multiplier;
         }
         return fvalue;
    }

    private static int Mul(int ivalue, float multiplier)
    {
        ivalue = Mathf.RoundToInt(ivalue * multiplier);
        return ivalue;
    }

    /// <summary>
    /// This is the integer form of the float MulM. It runs even for multiplier 1, where the result
    /// equals ivalue.
    /// </summary>
    private static int MulM(int ivalue, float multiplier)
    {
        ivalue = 1 + Mathf.RoundToInt((ivalue-1) * multiplier);
        return ivalue;
    }

    /// <summary>
    /// GuessAmount treats these command names as currency lines; the match is exact and
    /// case-sensitive.
    /// </summary>
    private static string[] currencies = { "Resource1", "Resource2", "Coins", "Food", "Energy", "PrestigeA" };

    /// <summary>
    /// A run of these characters is read as one operator, so a value must not begin with one: "=-5"
    /// is read as operator "=-", which ApplyModifier rejects.
    /// </summary>
    private static bool IsOp(char c)
    {
        return c == '+' || c == '=' || c == '-' || c == '*' || c == '/' || c == '>';
    }

    public void Activate(Game game, Technology technology, float multiplier, IUpgradeIntercept intercept)
    {
        // ImpulseCommands must not be null here. Empty lines are dropped, and the rest run in
        // order, each on its own.
        string[] lines = ImpulseCommands.Split(NewLines, StringSplitOptions.RemoveEmptyEntries);
        for (int a = 0; a < lines.Length; a++)
        {
            SplitCommand(lines[a], out string cmd, out string cmdItm, out string cmdProp, out string op, out string value);
            // Currency.None means the line produced nothing to deliver; only the Resource1 and
            // Resource2 cases replace it.
            ResourceSet resourceSet = new ResourceSet(Currency.None, 0);
            switch (cmd)
            {
                // Example: with 200 Standard stored, "Resource1*=1.5" at multiplier 1 computes
                // 300, and then ApplyModifierR subtracts the stored amount.
                case "Resource1": resourceSet = ApplyModifierR(game, Currency.Standard, op, value, multiplier); break;
                case "Resource2": resourceSet = ApplyModifierR(game, Currency.Premium, op, value, multiplier); break;
                case "World":
                    var world = game.World;
                    Debug.Log($"SEnding message {cmdProp} to {world} with {value}");
                    // Unity's SendMessage calls the method named by cmdProp on the scripts of the
                    // world's game object, passing value as a string. The operator is ignored, so
                    // "World.Foo=bar" calls Foo("bar").
                    world.SendMessage(cmdProp, value); break;
                case "Game":
                    Debug.Log($"Sending message {cmdProp} to {game} with {value}");
                    game.SendMessage(cmdProp, value); break;
                case "RequestNotif": Notifications.RequestPermission(); break;
                // Unknown commands are logged and skipped, and the remaining lines still run.
                default: Debug.LogError("Unable to find command " + cmd); break;
            }
            if (resourceSet.ResourceId != Currency.None)
            {
                // When an intercept is given, it takes the resource set instead of the game.
                if (intercept != null)
                {
                    intercept.Intercept(resourceSet);
                }
                else
                {
                    game.Deliver(new Game.ResourceDelivery(resourceSet).MakeAnimated(), true);
                }
            }
        }
    }

    /// <summary>
    /// Scans ImpulseCommands, then Commands, for the first line whose name is in currencies. ovalue
    /// is the value text without its operator, so "Coins*=2" gives "Coins" and "2". Both outputs
    /// stay null when nothing matches.
    /// </summary>
    public void GuessAmount(out string ocurrency, out string ovalue)
    {
        ocurrency = null;
        ovalue = null;
        // A null text concatenates as empty, and the "\n" keeps the last impulse line apart from
        // the first command line.
        string[] lines = (ImpulseCommands + "\n" + Commands).Split(NewLines, StringSplitOptions.RemoveEmptyEntries);
        for (int a = 0; a < lines.Length; a++)
        {
            SplitCommand(lines[a], out string cmd, out string cmdItm, out string cmdProp, out string op, out string value);
            if (Array.IndexOf(currencies, cmd) >= 0)
            {
                ocurrency = cmd;
                ovalue = value;
                return;
            }
        }
    }

    /// <summary>
    /// Previews the first stat line at multiplier 1, skipping Ability, resource and unknown lines.
    /// state is a copy, so the caller's data is untouched. With no stat line, Field is null and
    /// both values are 0.
    /// </summary>
    public UpgradeMeta GetMeta(StateData state)
    {
        string[] lines = (ImpulseCommands + "\n" + Commands).Split(NewLines, StringSplitOptions.RemoveEmptyEntries);
        for (int a = 0; a < lines.Length; a++)
        {
            SplitCommand(lines[a], out string cmd, out string cmdItm, out string cmdProp, out string op, out string value);
            if (cmd == null)
            { continue; }
            switch (cmd)
            {
                case "StandardIncomeFactor": return GetMeta(ref state.StandardIncomeFactor, cmd, op, value);
                case "PremiumIncomeFactor": return GetMeta(ref state.PremiumIncomeFactor, cmd, op, value);
                case "PremiumCostFactor": return GetMeta(ref state.PremiumCostFactor, cmd, op, value);
                case "TowerCostFactor": return GetMeta(ref state.TowerCostFactor, cmd, op, value);
                case "PremiumPerDay": return GetMeta(ref state.PremiumPerDay, cmd, op, value);
                case "StartingScrap": return GetMeta(ref state.StartingScrap, cmd, op, value);
                case "AutoMergeCount": return GetMeta(ref state.AutoMergeCount, cmd, op, value);
                case "CrateOpenDragCount": return GetMeta(ref state.CrateOpenDragCount, cmd, op, value);
                case "BoxInterval": return GetMeta(ref state.BoxInterval, cmd, op, value);
                case "BoxTowerLevel": return GetMeta(ref state.BoxTowerLevel, cmd, op, value);
                case "IdleCollectDuration": return GetMeta(ref state.IdleCollectDuration, cmd, op, value);
                case "IdleIncomeFactor": return GetMeta(ref state.IdleIncomeFactor, cmd, op, value);
                case "DailyBonusModifier": return GetMeta(ref state.DailyBonusModifier, cmd, op, value);
                case "WheelDurationModifier": return GetMeta(ref state.WheelDurationModifier, cmd, op, value);
                case "BannerAdvertFactor": return GetMeta(ref state.BannerAdvertFactor, cmd, op, value);
                case "PrestigeDiamondFactor": return GetMeta(ref state.PrestigeDiamondFactor, cmd, op, value);
                case "CrateDiamondChance": return GetMeta(ref state.CrateDiamondChance, cmd, op, value);
                case "PhoenixChance": return GetMeta(ref state.PhoenixChance, cmd, op, value);
                case "AlchemyPower": return GetMeta(ref state.AlchemyPower, cmd, op, value);
                case "DoubleCrateChance": return GetMeta(ref state.DoubleCrateChance, cmd, op, value);
                case "UnlockedCodes": return GetMeta(ref state.UnlockedCodes, cmd, op, value);
            }
        }
        return new UpgradeMeta();
    }

    /// <summary>
    /// Field is the command name, CurrentValue is the stat as it stands, and NewValue is the stat
    /// after one application of the line.
    /// </summary>
    public struct UpgradeMeta
    {
        public string Field;
        public float CurrentValue;
        public float NewValue;
    }

    /// <summary>
    /// The operator works on a local copy, so item is never changed even though it is passed by
    /// ref.
    /// </summary>
    private UpgradeMeta GetMeta(ref float item, string cmd, string op, string value)
    {
        float cv = item, cv1 = cv;
        ApplyModifier(ref cv1, op, value);
        return new UpgradeMeta { CurrentValue = item, Field = cmd, NewValue = cv1 };
    }

    private UpgradeMeta GetMeta(ref int item, string cmd, string op, string value)
    {
        // Converts to float and uses the float operator, so the preview has no rounding or integer
        // division: 3 with "/=2" previews 1.5.
        float cv = item, cv1 = cv;
        ApplyModifier(ref cv1, op, value);
        return new UpgradeMeta { CurrentValue = item, Field = cmd, NewValue = cv1 };
    }

    /// <summary>
    /// Applies the operator, with the multiplier, to the stored amount of resourceId, then
    /// subtracts rc.Amount from the result before Activate passes the set on.
    /// </summary>
    private ResourceSet ApplyModifierR(Game game, Currency resourceId, string op, string value, float multiplier)
    {
        ResourceSet rc = new ResourceSet(resourceId, game.GetResource(resourceId).Amount);
        ResourceSet rs1 = rc;
        float val = rc.Amount;
        ApplyModifier(ref val, op, value, multiplier);
        rs1.Amount = val;
        rs1.Amount -= rc.Amount;
        return rs1;
    }

    /// <summary>
    /// Runs Commands in order and returns state, which is a struct passed by value, so callers must
    /// keep the return value. Later lines see earlier changes: a factor at 1 with "+=1" then "*=2"
    /// ends at 4.
    /// </summary>
    public StateData Apply(StateData state, float multiplier = 1)
    {
        string[] lines = Commands.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        for (int a = 0; a < lines.Length; a++)
        {
            SplitCommand(lines[a], out string cmd, out string cmdItm, out string cmdProp, out string op, out string value);
            if (cmd == null)
            { continue; }
            switch (cmd)
            {
                case "StandardIncomeFactor": ApplyModifier(ref state.StandardIncomeFactor, op, value, multiplier); break;
                case "PremiumIncomeFactor": ApplyModifier(ref state.PremiumIncomeFactor, op, value, multiplier); break;
                case "PremiumCostFactor": ApplyModifier(ref state.PremiumCostFactor, op, value, multiplier); break;
                case "TowerCostFactor": ApplyModifier(ref state.TowerCostFactor, op, value, multiplier); break;
                case "PremiumPerDay": ApplyModifier(ref state.PremiumPerDay, op, value, multiplier); break;
                case "StartingScrap": ApplyModifier(ref state.StartingScrap, op, value, multiplier); break;
                case "AutoMergeCount": ApplyModifier(ref state.AutoMergeCount, op, value, multiplier); break;
                case "CrateOpenDragCount": ApplyModifier(ref state.CrateOpenDragCount, op, value, multiplier); break;
                case "BoxInterval": ApplyModifier(ref state.BoxInterval, op, value, multiplier); break;
                case "BoxTowerLevel": ApplyModifier(ref state.BoxTowerLevel, op, value, multiplier); break;
                case "IdleCollectDuration": ApplyModifier(ref state.IdleCollectDuration, op, value, multiplier); break;
                case "IdleIncomeFactor": ApplyModifier(ref state.IdleIncomeFactor, op, value, multiplier); break;
                case "DailyBonusModifier": ApplyModifier(ref state.DailyBonusModifier, op, value, multiplier); break;
                case "WheelDurationModifier": ApplyModifier(ref state.WheelDurationModifier, op, value, multiplier); break;
                case "BannerAdvertFactor": ApplyModifier(ref state.BannerAdvertFactor, op, value, multiplier); break;
                case "PrestigeDiamondFactor": ApplyModifier(ref state.PrestigeDiamondFactor, op, value, multiplier); break;
                case "CrateDiamondChance": ApplyModifier(ref state.CrateDiamondChance, op, value, multiplier); break;
                case "PhoenixChance": ApplyModifier(ref state.PhoenixChance, op, value, multiplier); break;
                case "AlchemyPower": ApplyModifier(ref state.AlchemyPower, op, value, multiplier); break;
                case "DoubleCrateChance": ApplyModifier(ref state.DoubleCrateChance, op, value, multiplier); break;
                case "UnlockedCodes": ApplyModifier(ref state.UnlockedCodes, op, value, multiplier); break;
                case "Ability":
                    // The bit index comes from the property: "Ability.3=true" sets bit 3 (mask 8),
                    // and "Ability.3=false" clears it. The operator is ignored, and a bad index or
                    // flag throws from int.Parse or bool.Parse.
                    int ability = int.Parse(cmdProp);
                    // A uint shift uses only the low five bits of its count, so index 32 maps to
                    // bit 0.
                    uint abilityMask = (uint)1 << ability;
                    state.AbilityMask &= ~abilityMask;
                    if (bool.Parse(value))
                    {
                        state.AbilityMask |= abilityMask;
                    }
                    break;
                default:
                    Debug.LogError($"Unknown command: {lines[a]} in {this}");
                    break;
            }
        }
        return state;
    }

    [Serializable]
    public struct StateData
    {
        public float StandardIncomeFactor;
        public float PremiumIncomeFactor;
        public float PremiumCostFactor;
        public float TowerCostFactor;
        public int PremiumPerDay;
        public float StartingScrap;
        public int AutoMergeCount;
        public int CrateOpenDragCount;
        public float BoxInterval;
        public int BoxTowerLevel;
        public float IdleIncomeFactor;
        public float IdleCollectDuration;
        public float DailyBonusModifier;
        public float WheelDurationModifier;
        public float BannerAdvertFactor;
        public float PrestigeDiamondFactor;
        public float CrateDiamondChance;
        public float PhoenixChance;
        public float AlchemyPower;
        public float DoubleCrateChance;
        public uint AbilityMask;
        public int UnlockedCodes;
        
        /// <summary>
        /// AutoMergeCount, CrateOpenDragCount and UnlockedCodes are not listed here and so start at
        /// 0.
        /// </summary>
        public readonly static StateData Identity = new StateData
        {
            StandardIncomeFactor = 1,
            PremiumIncomeFactor = 1,
            PremiumCostFactor = 1,
            TowerCostFactor = 1,
            PremiumPerDay = 0,
            StartingScrap = 1000,
            BoxInterval = 0,
            BoxTowerLevel = 0,
            IdleIncomeFactor = 1,
            IdleCollectDuration = 0,
            DailyBonusModifier = 0.05f,
            WheelDurationModifier = 0,
            BannerAdvertFactor = 1.2f,
            PrestigeDiamondFactor = 1,
            CrateDiamondChance = 0.01f,
            PhoenixChance = 0.2f,
            AlchemyPower = 1,
            DoubleCrateChance = 0.0f,
            AbilityMask = 0
        };
    }
}
