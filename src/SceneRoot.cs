/*
 * Supplies the base helpers for additively loaded scene singletons. Require starts the async load
 * only once and reports whether the Instance is ready. GetInstance returns it once the named scene
 * is loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneRoot<T> : Singleton<SceneRoot<T>> where T : class {
    protected static bool Require(string name, ref bool attemptedLoad) {
        if (!attemptedLoad) {
            SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            attemptedLoad = true;
        }
        return Instance != null;
    }

    protected static T GetInstance(string name) {
        if (SceneManager.GetSceneByName(name).isLoaded) {
            return (T)(object) Instance;
        }
        return null;
    }
}
