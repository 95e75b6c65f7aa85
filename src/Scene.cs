using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using TimeSpan = System.TimeSpan;

public class Scene : Singleton<Scene> {
    public static readonly Notifications.Configuration Notif_ComeBack = Notifications.Configuration.Default;
    public static readonly Notifications.Configuration Notif_IdleScraps = new Notifications.Configuration(Notifications.Configuration.Default) {
        Channel = "Event",
        EnableVibrate = true,
        IconFile_Large = "idle_income",
    };
    public static readonly Notifications.Configuration Notif_DailyGems = new Notifications.Configuration(Notifications.Configuration.Default) {
        IconFile_Large = "daily_gems",
    };

    public TimeQualityRange TimeQuality = new TimeQualityRange();

    public const float TQ_BoxOpen = 4.8f;
    public const float TQ_TowerMerge = 5f;
    public const float TQ_TabOpen = 1f;
    public const float TQ_TabClose = 0.3f;

    public CameraManager CameraManager;
    public Settings Settings;
    public AdvertManager AdvertManager;
    public AudioManager AudioManager;
    public Persistence Persistence;
    public PurchaseManager PurchaseManager;

    [NonSerialized]
    public bool IsLoaded;

    public string AndroidAppId;
    public string IOSAppId;
    public string WindowsAppId;


    bool wasPaused = false;
    float slowL = 0f;
    bool isSlow = false;

    List<Action> LoadQueue = new List<Action>();

    bool isFocused = true;

    static string[] _quipIdleCollect = new string[] {
        "你有碎片等待.",
        "碎片收集达到容量.",
        "碎片收集已满.",
        "你的碎片被封顶了.",
    };
    
    public Game Game {
        get { return Singleton<Game>.Instance; }
    }

    public string AppId {
        get {
            return AndroidAppId;
        }
    }

    public bool IsLoadQueueEmpty {
        get { return LoadQueue.Count == 0; }
    }

    public void Awake() {
        Game.gameObject.SetActive(false);
        Game.Initialise();
        Game.gameObject.SetActive(true);
        LoadQueue.Add(null);
    }

    public void Start() {
        Persistence.LoadGame(Game);
        if (Game.IsLoaded() == false) {
            Game.NotifyGameStart(false);
        }
        if (SplashScript.Exists == false) {
            Application.targetFrameRate = 60;
            NotifySceneLoaded();
        }
    }

    public void AddLoadItem(Action action) {
        LoadQueue.Add(action);
    }

    public void OnEnable() {
        Shader.EnableKeyword("UNITY_PLAYING");
    }

    public void OnDisable() {
        Shader.DisableKeyword("UNITY_PLAYING");
    }

    public void OnApplicationFocus(bool focus) {
        isFocused = focus;
    }

    public void OnApplicationPause(bool paused) {
        wasPaused = paused;
        if (paused) {
            NotifyIdleBegin(false);
        }
        else {
            NotifyResume();
        }
}

    public void OnApplicationQuit() {
        NotifyIdleBegin(true);
    }

    public void NotifySceneLoaded() {
        IsLoaded = true;
        AudioManager.NotifySceneLoaded();
        Game.NotifySceneLoaded();
    }

    public void LateUpdate() {
        bool shouldExecuteQueue = false;

        if (LoadQueue.Count > 0) {
            var action = LoadQueue[0];
            LoadQueue.RemoveAt(0);
            if (action != null) {
                action.Invoke();
            }
            shouldExecuteQueue = true;

        }

        if (SplashScript.Exists == false || SplashScript.IsLoaded) {
            if (shouldExecuteQueue == false) {
                if (Settings.GetPowerSave() == false) {
                    int fr = QualitySettings.vSyncCount;
                    if (fr != 1)
                        QualitySettings.vSyncCount = 1;
                    return;
                }

                bool isHq = TimeQuality.GetIsHQ();
                if (Game.Coordinator.TutorialId < 30) {
                    isHq = true;
                }
                if (TimeQuality.TimeSinceHQ() < 15f && CameraManager.MainCamera.isActiveAndEnabled) {
                    isHq = true;
                }
                if (TimeQuality.TimeSinceHQ() > 20f) {
                    Scene.Instance.AdvertManager.NotifyLoadPoint(false);
                    Game.Earth.StageTransition.NotifyLoadPoint();
                }

                int slowThreshold = isSlow ? 28 : 20;

                if (1f / Time.smoothDeltaTime < slowThreshold && isHq) {
                    slowL = Mathf.Max(slowL + Time.deltaTime, 0f);
                }
                if (1f / Time.smoothDeltaTime > slowThreshold + 5) {
                    slowL = Mathf.Min(slowL - Time.deltaTime, 0f);
                }

                if (slowL > 8f) {
                    isSlow = true;
                }
                else if (slowL < -2f) {
                    isSlow = false;
                }

                int freq = isSlow ? 0 : isHq ? 1 : 2;

                if (freq == 2) {
                    Thread.Sleep(16);
                    freq = 1;
                }

                if (QualitySettings.vSyncCount != freq) {
                    QualitySettings.vSyncCount = freq;
                }
            }
        }
    }

    public void NotifySaveAction() {
        Persistence.NotifySaveAction();
    }

    public void SaveGame() {
        Persistence.PerformSave(true, false);
    }

    public void RestartGame() {
        Persistence.Clear();
        SceneManager.LoadScene(0);
    }

    void NotifyIdleBegin(bool isQuit = false) {
        if (Game.IsLoaded() == false) {
            return;
        }

        bool developer = false;
        if (Settings.GetDeveloperMode()) {
            developer = true;
        }

        if (developer == false) {
            Persistence.AttemptSaveGame(isQuit);
        }

        SetNotifications();
    }

    void NotifyResume() {
        ClearNotifications();
        Game.Coordinator.NotifyResume();

        if (Game.IsLoaded()) {
            Game.UpdateTimePassed(true, false);
        }
    }   

    public void SetNotifications() {
        if (Settings.GetNotifications()) {
            var firstComeBackTitle = new List<string>() { "你在哪?", "回来", "魔法建筑师", "我们在等待", "魔法建筑师" };
            var comeBackQuips = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("回来", "好一堆碎片!"),
                new KeyValuePair<string, string>("你在哪?", "别忘了花掉你的碎片"),
                new KeyValuePair<string, string>("我们在等待...", "回来, 它越来越兽"),
                new KeyValuePair<string, string>("让我们战斗", "这场战争真的是龙出"),
                new KeyValuePair<string, string>("让我们战斗", "准备好更多的战斗?"),
            };
            if (Game.CanPrestige()) {
                comeBackQuips.Add(new KeyValuePair<string, string>("声望准备就绪", "声望的时候到了!"));
                comeBackQuips.Add(new KeyValuePair<string, string>(null, "你的城堡准备好了."));
            }
            else if (Game.Stats.MaxTowerLevel >= 18) {
                comeBackQuips.Add(new KeyValuePair<string, string>(null, "建造那座城堡."));
                comeBackQuips.Add(new KeyValuePair<string, string>(null, "你的龙正在等待孵化."));
            }
            else {
                var stats = Game.ComputeLevelStats(2.5f);
                if (stats.LevelF > stats.MaxLevel - 0.5f) {
                    comeBackQuips.Add(new KeyValuePair<string, string>(null, "是时候解锁新塔了."));
                }
                comeBackQuips.Add(new KeyValuePair<string, string>(null, "你的防御需要改进."));
            }
            var list = new List<NotifItem>();
            var idleCollectTime = TimeSpan.FromMinutes(Game.Technology.State.IdleCollectDuration);
            if (idleCollectTime > TimeSpan.Zero && Game.IsTimeCheated == false) {
                list.Add(new NotifItem("IdleCollect", "碎片收集器", _quipIdleCollect.SelectRandom(), idleCollectTime, Notif_IdleScraps));
            }
            var dayCounts = new List<float>() { 1.9f, 4.8f, 7.95f, 13.85f };
            int counter = 0;
            if (Game.Technology.State.PremiumPerDay > 0) {
                int premiumPerDay = Game.Technology.State.PremiumPerDay;
                list.Add(new NotifItem("GemsDelivery", "宝石运送", Consume(new List<string>() { "不要忘记你的每日宝石!", "获取您的每日" + premiumPerDay + "颗宝石.", "收集您的每日" + premiumPerDay + "颗宝石.", "您有" + premiumPerDay + "颗宝石等着你." }), TimeSpan.FromDays(dayCounts[counter++]), Notif_DailyGems));
            }

            while (counter < dayCounts.Count) {
                var firstQuip = Consume(comeBackQuips);
                list.Add(new NotifItem("ComeBack" + counter, firstQuip.Key == null ? Consume(firstComeBackTitle) : firstQuip.Key, firstQuip.Value, TimeSpan.FromDays(dayCounts[counter]), Notif_ComeBack));
                counter++;
            }

            list.Sort();
            while (list.Count > 0 && list[0].Delay <= TimeSpan.FromSeconds(10)) {
                list.RemoveAt(0);
            }
            for (int j = 0; j < list.Count; ++j) {
                if (list[j].Delay <= TimeSpan.FromDays(28)) { 
                    Notifications.SendNotification(j, list[j].Delay, list[j].Title, list[j].Quip, list[j].Configuration);
                }
            }
        }
    }

    public void ClearNotifications() {
        Notifications.Clear();
    }

    struct NotifItem : IComparable<NotifItem> {
        public string Name;
        public string Title;
        public string Quip;
        public TimeSpan Delay;
        public Notifications.Configuration Configuration;

        public NotifItem(string name, string title, string quip, TimeSpan delay, Notifications.Configuration config) {
            Name = name;
            Title = title;
            Quip = quip;
            Delay = delay;
            Configuration = config;
        }

        public int CompareTo(NotifItem other) {
            if (Delay < other.Delay) {
                return -1;
            }
            if (Delay > other.Delay) {
                return 1;
            }
            return 0;
        }
    }

    TimeSpan TimeSpanFromSeconds(float timeSeconds) {
        if (timeSeconds > 2419200) {
            return TimeSpan.MaxValue;
        }
        if (timeSeconds < 0) {
            return TimeSpan.Zero;
        }
        return TimeSpan.FromSeconds(timeSeconds);
    }

    T Consume<T>(List<T> messages) {
        int index = UnityEngine.Random.Range(0, messages.Count);
        T result = messages[index];
        if (messages.Count > 1) {
            messages.RemoveAt(index);
        }
        return result;
    }

    public static bool TryMinimise() {
        Debug2.Log("Attempting minimise");
#if UNITY_ANDROID
        try {
            var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            if (activity != null) {
                activity.Call<bool>("moveTaskToBack", true);
            }
            return true;
        }
        catch {
        }
#endif
        return false;
    }

    public const int BusyId_Wait = 2;
    public const int BusyId_Acorn = 3;
    public const int BusyId_Achievement = 5;
    public const int BusyId_PreConversation = 8;
    public const int BusyId_Conversation = 10;
    public const int BusyId_AchievementBegin = 20;
    public const int BusyId_Zoomer = 40;
    public const int BusyId_Castle = 50;

    public struct Busy : IDisposable {
        static List<int> currentBusyIds = new List<int>();

        public int BusyId;

        public Busy(int id) {
            BusyId = id;
            if (id >= 0) {
                int at = 0;
                while (at < currentBusyIds.Count && currentBusyIds[at] < id) {
                    at++;
                }
                currentBusyIds.Insert(at, BusyId);
            }
        }

        public static int currentBusyId {
            get {
                if (Singleton<Scene>.Instance.CameraManager.HasOverlays) {
                    return 1000;
                }
                if (currentBusyIds.Count > 0) {
                    return currentBusyIds[currentBusyIds.Count - 1];
                }
                return 0;
            }
        }

        public bool IsValid {
            get { return BusyId >= 0; }
        }

        public bool IsActive {
            get { return BusyId >= currentBusyId; }
        }

        public void Dispose() {
            if (BusyId >= 0) {
                currentBusyIds.Remove(BusyId);
                BusyId = -1;
            }
        }
    }
}
