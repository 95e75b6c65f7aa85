/*
 * Scene root for "Tavern" that passes its name and a private load flag to SceneRoot's Require and
 * GetInstance.
 */
using UnityEngine;

public class SR_Tavern : SceneRoot<SR_Tavern>
{
    public const string SceneName = "Tavern";

	private static bool attemptedLoad;
    public static bool Require() { return Require(SceneName, ref attemptedLoad); }
    public static SR_Tavern GetInstance() { return GetInstance(SceneName); }
}
