using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public struct GameMeta
{
    public string ChannelId;
    public string DeviceName;

    public float Resource_Standard;
    public float Resource_Premium;
    public float Resource_Prestige;

    public DateTime UpdateTime;
    public TimeSpan PlayTime;

    public int SerialVersion;
    public bool IsCorrupt;

    /// <summary>
    /// Versions above Game.SerialVersion, the one this build writes, are treated as not loadable.
    /// </summary>
    public bool Incompatible => SerialVersion > Game.SerialVersion;
    
    public override string ToString()
    {
        return "Scraps: " + UIGame.StringifyValue(Resource_Standard, false)
        + " Gems: " + UIGame.StringifyValue(Resource_Premium, false);
    }
}
