/*
 * Gives typed access to the additively loaded scene named "DVLMD", with a per-class flag so it is
 * requested only once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SR_DVLMode : SceneRoot<SR_DVLMode> {
    public const string SceneName = "DVLMD";
    static bool attemptedLoad = false;

    public static bool Require() {
        return Require(SceneName, ref attemptedLoad);
    }

    public static SR_DVLMode GetInstance() {
        return GetInstance(SceneName);
    }
}
