/*
 * Runs rewarded video and banner ads on top of the Google Mobile Ads API. A static list of
 * RewardProvider objects, here holding only the shared Admob provider, is brought up gradually:
 * Update calls NotifyLoadPoint once per frame, and each call moves through a four-step cycle of
 * initialise, request, wait and advance for each provider. ShowRewardedAd plays the first ready
 * provider, and results that providers pass to NotifyAdComplete are queued and run on a later
 * Update. Update also creates, destroys and retries the banner, and the banner's loaded height is
 * kept in a static field that layout code reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GoogleMobileAds.Api;
using UnityEngine.SceneManagement;

public class AdvertManager : MonoBehaviour
{
    // banner id's
    public const string PP_TestMode = "AdsTestMode";

    // android
    public const string AndroidBannerId = "YOUR_ANDROID_BANNER_AD_UNIT_ID";

    // ios
    public const string iOSBannerId = "YOUR_IOS_BANNER_AD_UNIT_ID";

    /// <summary>
    /// Shared by every instance and also listed in providers. This lets Update drive it directly as
    /// the core provider, while the load cycle treats it like any other provider.
    /// </summary>
    public static RewardProv_Admob Admob = new RewardProv_Admob();

    /// <summary>
    /// Order matters here: RewardReady and ShowRewardedAd check providers from index 0 upward, and
    /// NotifyLoadPoint cycles through them in this same order.
    /// </summary>
    private static RewardProvider[] providers = new RewardProvider[] {
        Admob
    };

    /// <summary>
    /// This is static, so the test-mode switch in PreInitialise happens once per run, even if
    /// several AdvertManager instances wake.
    /// </summary>
    private static bool isPreinitialised;

    /// <summary>
    /// When outside code assigns this, SetBannerEnabled forwards to it and does not set
    /// BannerEnabled itself.
    /// </summary>
    public static Action<bool> SetBannerVisibility;
    private static float bannerHeight;

    /// <summary>
    /// True when at least one provider has an ad loaded. With no providers it is false.
    /// </summary>
    public bool RewardReady
    {
        get
        {
            for (int i = 0; i < providers.Length; i++)
            {
                if (providers[i].IsReady)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public bool BannerEnabled { get; private set; }

    public bool BannerVisible
    {
        get
        {
            return bannerHeight > 0f;
        }
    }

    public float BannerHeight
    {
        get
        {
            return bannerHeight;
        }
    }

    public bool EnableReward = true;

    /// <summary>
    /// Counts completed load steps, and -1 means none yet. loadId divided by 4 picks the provider,
    /// and loadId modulo 4 picks the step.
    /// </summary>
    private int loadId = -1;
    /// <summary>
    /// Time.time of the last step advance. Step 2 measures its 10 second wait from this value.
    /// </summary>
    private float lastLoadTime = -1f;
    /// <summary>
    /// Counts down in Update. While it is positive, passive load points hold back at the initialise
    /// step.
    /// </summary>
    private float delayTimer;

    /// <summary>
    /// The body runs only on the first call. If test mode is stored as 1, every provider switches
    /// to test ads before any of them loads.
    /// </summary>
    private static void PreInitialise()
    {
        if(isPreinitialised) {
            return;
        }

        isPreinitialised = true;
        if(PlayerPrefs.GetInt(PP_TestMode, 0) == 1) {
            for (int i = 0; i < providers.Length; i++)
            {
                providers[i].SwitchToTest();
            }
            Debug.Log("Running reward ads in test mode");
        }
    }

    public void Awake()
    {
        PreInitialise();
    }

    /// <summary>
    /// Lets a loading screen initialise one provider per call. Pass 0, 1, 2 and so on, and stop
    /// when it returns false, which happens once id reaches the provider count.
    /// </summary>
    public static bool PreloadStep(int id)
    {
        PreInitialise();

        if (id < providers.Length)
        {
            if(!providers[id].IsInitialised) {
                providers[id].Initialise();
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Advances the load cycle by at most one step and returns whether it moved. The first call
    /// only moves loadId from -1 to 0. After that the steps run in order: step 0 initialises the
    /// provider, step 1 requests an ad unless some provider is already ready, step 2 holds until 10
    /// seconds have passed since the last advance, and step 3 just moves on to the next provider's
    /// step 0.
    /// </summary>
    public bool NotifyLoadPoint(bool passive = false)
    {
        if (providers.Length == 0)
        {
            return false;
        }

        bool allow = true;

        if (loadId >= 0)
        {
            // Example with one provider: loadId 5 gives provider (5/4)%1 = 0 at step 5%4 = 1. The
            // same provider is therefore revisited every four steps.
            int providerId = (loadId / 4) % providers.Length;
            RewardProvider provider = providers[providerId];
            switch(loadId % 4) {
                case 0:
                    if(!provider.IsInitialised) {
                        // Only passive calls, the ones made from Update, wait out LoadAdIn's
                        // delay. A non-passive call initialises at once.
                        if(delayTimer > 0f && passive == true) {
                            allow = false;
                        } else {
                            provider.Initialise();
                        }
                    }
                    break;

                case 1:
                    if(!RewardReady) {
                        providers[providerId].Request();
                    }
                    break;

                case 2:
                    // Example: if step 1 advanced at time 30, every call before time 40 returns
                    // false. As a result, requests happen at most about once per 10 seconds of
                    // cycling.
                    if(Time.time - lastLoadTime < 10f) {
                        allow = false;
                    }
                    break;
            }
        }
        if(allow) {
            loadId++;
            // Every allowed advance resets this time, including advances made by steps 0, 1 and 3.
            lastLoadTime = Time.time;
        }

        return allow;
    }

    /// <summary>
    /// Delays passive initialisation by the given number of seconds. It has no effect on providers
    /// that are already initialised.
    /// </summary>
    public void LoadAdIn(float delay = 0f)
    {
        delayTimer = delay;
    }

    public void Update()
    {
        // Only find a few update actions per frame, so we don't skip
        int max = 10;
        // Runs queued ad results on the main thread. Each action is removed from the list under
        // the lock but invoked after the lock is released, so a callback can queue further work
        // without blocking.
        while(updateActions.Count > 0 && max-- > 0) {
            Action act;
            lock(updateActions) {
                act = updateActions[0];
                updateActions.RemoveAt(0);
            }
            act();
        }

        if(delayTimer > 0f) {
            delayTimer -= Time.deltaTime;
        }

        // load core provider
        if(!Admob.IsInitialised && BannerEnabled) {
            // Admob is started early when a banner is wanted, because the banner branch below only
            // runs once Admob is initialised.
            Admob.Initialise();
        } else if(Admob.IsInitialised && UpdateBannerAdsState()) {
            return;
        } else { // spread out load steps
            NotifyLoadPoint(true);
        }
    }

    /// <summary>
    /// With EnableReward off, the reward is granted at once and no ad is shown. Otherwise the first
    /// ready provider shows its ad and reports the result through its own path. If no provider is
    /// ready, the callback gets false right away.
    /// </summary>
    public void ShowRewardedAd(Action<bool> onResult)
    {
        if(!EnableReward) {
            onResult(true);
            return;
        }

        for (int i = 0; i < providers.Length; i++)
        {
            if(!providers[i].IsReady) {
                continue;
            }

            providers[i].Show(onResult);
            return;
        }

        if(onResult != null) {
            onResult(false);
        }
    }

    public void ShowTestSuite()
    {
    }

    public void SetBannerEnabled(bool enable)
    {
        if(SetBannerVisibility != null) {
            SetBannerVisibility(enable);
        } else {
            BannerEnabled = enable;
        }
    }

    private BannerView bannerView;
    private Coroutine bannerLoadCoroutine;

    /// <summary>
    /// Returns true only on a frame that creates or destroys the banner view. Enabled with no view:
    /// it builds a standard-size banner at the top, hooks its events and loads it. Disabled with a
    /// view: it hides and destroys the view. Disabled with no view: it zeroes the stored height, so
    /// after a destroy the height only clears on the following frame.
    /// </summary>
    private bool UpdateBannerAdsState()
    {
        string bannerId = AndroidBannerId;

        if(BannerEnabled) {
            if(bannerView == null && !string.IsNullOrEmpty(bannerId)) {
                if(bannerView == null) {
                    bannerView = new BannerView(bannerId, AdSize.Banner, AdPosition.Top);
                    bannerView.OnAdLoaded += BannerView_OnAdLoaded;
                    bannerView.OnAdFailedToLoad += BannerView_OnAdFailedToLoad;

                    bannerView.LoadAd(new AdRequest.Builder().Build());
                } else {
                    bannerView.Show();
                }

                return true;
            }
        } else if(bannerView != null) {
            bannerView.Hide();
            bannerView.Destroy();
            bannerView = null;

            return true;
        } else {
            bannerHeight = 0f;
        }
        return false;
    }

    private void BannerView_OnAdLoaded(object sender, EventArgs e)
    {
        NotifyBannerLoadResult(true);

        if (bannerView != null)
        {
            bannerView.Show();
        }
    }

    private void BannerView_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        Debug.Log("Banners failed with: " + e.Message);
        NotifyBannerLoadResult(false);

        if (bannerView != null) {
            bannerView.Hide();
        }
    }

    /// <summary>
    /// On success the height becomes AdSize.Banner.Height and any pending retry is stopped. On
    /// failure the height drops to 0 and a fresh retry replaces the old one, so at most one retry
    /// runs at a time.
    /// </summary>
    private void NotifyBannerLoadResult(bool result)
    {
        NotifyBannerHeight(result ? AdSize.Banner.Height : 0);
        if(bannerLoadCoroutine != null) {
            StopCoroutine(bannerLoadCoroutine);
        }
        bannerLoadCoroutine = result ? null : StartCoroutine(LoadBannerAd());
    }

    private IEnumerator LoadBannerAd()
    {
        // Only try every 15 seconds, in case it's invalid
        var st = Time.time;
        // Waits 15 seconds, ending early if the banner view is destroyed. It then reloads only if
        // the view still exists.
        while (bannerView != null && Time.time < st + 15f) {
            yield return null;
        }

        if (bannerView != null) {
            bannerView.LoadAd(new AdRequest.Builder().Build());
        }
    }

    /// <summary>
    /// Static, so banner code outside this class can report a height too. BannerVisible is true for
    /// any height above 0.
    /// </summary>
    public static void NotifyBannerHeight(float height)
    {
        bannerHeight = height;
    }


    // Performs action on ad complete
    private static List<Action> updateActions = new List<Action>();
    /// <summary>
    /// Queues the result for Update instead of calling it from the SDK event, which may come on
    /// the SDK's own thread; the queue is locked for that.
    /// </summary>
    public static void NotifyAdComplete(Action<bool> onResult, bool rewarded)
    {
        if(onResult == null) {
            return;
        }

        lock(updateActions) {
            updateActions.Add(delegate {
                onResult(rewarded);
            });
        }
    }


    /// <summary>
    /// Any nonzero stored value counts as test mode here, whereas PreInitialise acts only on a
    /// value of exactly 1.
    /// </summary>
    public static bool GetTestMode()
    {
        return PlayerPrefs.GetInt(PP_TestMode, 0) != 0;
    }

    public static void ToggleTestMode()
    {
        // Flips a stored 0 to 1 and a stored 1 to 0. PreInitialise reads this setting only on its
        // first call, so a toggle made after that does not change the providers' mode.
        int newMode = 1 - PlayerPrefs.GetInt(PP_TestMode, 0);
        Debug.Log("Setting ads test mode: " + newMode);
        PlayerPrefs.SetInt(PP_TestMode, newMode);
        PlayerPrefs.Save();
    }
}
