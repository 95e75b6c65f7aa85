/*
 * Drives the splash screen. It picks a quality level from the screen height, caps the frame rate
 * at 20, and over its first frames starts the main scene's additive load and the advert, purchase
 * and games-service preloads. Once the load is done, it unloads its own scene and tells Scene it
 * is loaded. The static Exists and IsLoaded flags let Scene know whether to wait.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScript : MonoBehaviour {
    const string UnityPlayerQualityKey = "UnityGraphicsQuality";
    const int UncappedTargetFR = 60;

    float awakeTime;
    public static bool Exists;
    public static bool IsLoaded = true;

    public RectTransform RT_LoadBar;

    int framesSinceAwake = 0;

    AsyncOperation loadOp;

    public int LowQualitySHeight = 1100;
    public int MedQualitySHeight = 1600;

    public float TimeSinceAwake {
        get { return Time.time-awakeTime; }
    }

    public void Awake() {
        // Screen height picks the quality: 1000 gives 0, 1200 gives 1, 1700 gives 2.
        int res = Screen.height >= LowQualitySHeight ? Screen.height >= MedQualitySHeight ? 2 : 1 : 0;
        if (QualitySettings.GetQualityLevel() != res) {
            int prev = QualitySettings.GetQualityLevel();
            QualitySettings.SetQualityLevel(res);
            PlayerPrefs.SetInt(UnityPlayerQualityKey, res);
            PlayerPrefs.Save();
            Debug.Log("Setting quality setting from " + prev + " to " + res);
        }
        Exists = true;
        Application.targetFrameRate = 20;
    }

    /// <summary>
    /// One step per frame. At framesSinceAwake 2 the load begins; at 4 id is 0 after subtracting 2,
    /// so the advert preload runs. At 5 the purchase preload runs, and at 6 the games-service
    /// preload runs.
    /// </summary>
    public void Update() {
        framesSinceAwake++;
        if (framesSinceAwake >= 2) {
            int id = framesSinceAwake - 2;
            if (id == 0) {
                BeginLoad();
            }
            id -= 2;
            
            if (id >= 0 && id < 1) {
                AdvertManager.PreloadStep(id);
            }
            id--;

            if (id >= 0 && id < 1) {
                PurchaseManager.BeginPreload();
            }
            id--;

            if (id >= 0 && id < 1) {
                GPGames.BeginPreload();
            }
            id--;
        }

        if (RT_LoadBar != null) {
            // The bar fills over the first 15 frames, whatever the real load progress.
            RT_LoadBar.anchorMax = new Vector2(Mathf.Clamp01(framesSinceAwake / 15f), 0f);
        }

        // Waits for the async load to finish, at least 0.5 s since BeginLoad, and for Scene to
        // exist before unloading.
        if (loadOp != null && loadOp.isDone && TimeSinceAwake > 0.5f && Scene.Instance != null) {
            UnloadSelf();
        }
    }

    void BeginLoad() {
        // If build scene 1 is already loaded, nothing needs loading and the splash removes itself
        // at once.
        if (SceneManager.GetSceneByBuildIndex(1).isLoaded) {
            UnloadSelf();
            return;
        }
        
        IsLoaded = false;
        awakeTime = Time.time;
        loadOp = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
    }

    void UnloadSelf() {
        // Restores the 60 fps cap and sets IsLoaded, which lets Scene's LateUpdate start its
        // frame-pacing logic.
        Application.targetFrameRate = UncappedTargetFR;
        IsLoaded = true;
        enabled = false;
        var curScene = gameObject.scene;
        SceneManager.UnloadSceneAsync(curScene);
        Scene.Instance.NotifySceneLoaded();
    }
}
