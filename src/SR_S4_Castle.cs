/*
 * Scene root for "S4_Castle" that exposes a mech transform and the castle. Require and GetInstance
 * pass the scene name and a per-class load flag to the base.
 */
using UnityEngine;

public class SR_S4_Castle : SceneRoot<SR_S4_Castle>
{
    public const string SceneName = "S4_Castle";

    public Transform MechTransform;
    public ECastle Castle;

    private static bool attemptedLoad;
    public static bool Require() { return Require(SceneName, ref attemptedLoad); }
    public static SR_S4_Castle GetInstance() { return GetInstance(SceneName); }
}
