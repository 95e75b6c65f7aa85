/*
 * Scene root for the "OrcMech" scene that exposes its mech logic and strip generators. Require and
 * GetInstance pass the scene name and this class's own load flag to the SceneRoot base.
 */
using UnityEngine;

public class SR_OrcMech : SceneRoot<SR_OrcMech>
{
    public const string SceneName = "OrcMech";

    public MechLogic Mech;
    public SGStripGen[] Strips;

    private static bool attemptedLoad;
    public static bool Require() { return Require(SceneName, ref attemptedLoad); }
    public static SR_OrcMech GetInstance() { return GetInstance(SceneName); }
}
