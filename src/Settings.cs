/*
 * Keeps the player's audio, effect, notification, banner and power-save choices in PlayerPrefs and
 * applies them to the audio mixer and the advert manager. Flags are read once in Start into
 * fields; each setter updates the field and saves at once. Volumes are stored as 0–1 values but
 * applied to the mixer in decibels through a cubic curve.
 */
using UnityEngine;
using UnityEngine.Audio;

public class Settings : MonoBehaviour {
    private const string MusicVolumeKey = "SET_AUDIO_MusicVol";
    private const string SoundVolumeKey = "SET_AUDIO_SoundVol";
    private const string ScreenShakeKey = "SET_EFFECT_ScreenShake";
    private const string NotificationsKey = "SET_Notifications";
    private const string BannerKey = "SET_ADS_Banner";
    private const string PowerSaveKey = "SET_POWERSAVE";

    public AudioMixer MasterMixer;

    bool screenShake;
    bool notifications;
    bool bannerAds;
    bool powerSave;
    bool developerMode = false;

	/// <summary>
	/// Defaults when nothing is stored: screen shake, notifications and power save are on, banner
	/// ads are off. Volumes are applied with save set to false, so starting up writes no volume
	/// prefs.
	/// </summary>
	public void Start() {
        float musicVol = GetAudioValue(MusicVolumeKey, "musicVol");
        float soundVol = GetAudioValue(SoundVolumeKey, "soundVol");
        SetMusicVolume(musicVol, false);
        SetSoundVolume(soundVol, false);
        screenShake = PlayerPrefs.GetInt(ScreenShakeKey, 1) != 0;
        notifications = PlayerPrefs.GetInt(NotificationsKey, 1) != 0;
        bannerAds = PlayerPrefs.GetInt(BannerKey, 0) != 0;
        powerSave = PlayerPrefs.GetInt(PowerSaveKey, 1) != 0;

        var advertManager = Scene.Instance.AdvertManager;
        if (advertManager != null) {
            advertManager.SetBannerEnabled(bannerAds);
        }

        
    }

	/// <summary>
	/// Cubic map from 0–1 to −80–0 dB: 0.5 gives −80·0.5³ = −10 dB, 1 gives 0, 0 gives −80. DBToNrm
	/// inverts it, so −10 dB gives 1 − 0.125^(1/3) = 0.5.
	/// </summary>
	float NrmToDB(float valueN) { return -80 * Mathf.Pow(1-valueN, 3);}
	float DBToNrm(float valueDB) { return 1f - Mathf.Pow(valueDB / -80f, 1 / 3f);}

    /// <summary>
    /// A stored value wins. Otherwise the mixer's current dB level for that parameter is converted
    /// back to 0–1. If the parameter can't be read, full volume is returned.
    /// </summary>
    float GetAudioValue(string key, string mixerName) {
        if (PlayerPrefs.HasKey(key)) {
            return PlayerPrefs.GetFloat(key);
        }
        else {
            float dbVal = 0f;
            if (MasterMixer.GetFloat(mixerName, out dbVal)) {
                return DBToNrm(dbVal);
            }
        }
        return 1f;
    }

    public float GetMusicVolume() {
        return GetAudioValue(MusicVolumeKey, "musicVol");
    }

    public void SetMusicVolume(float value, bool save = true) {
        MasterMixer.SetFloat("musicVol", NrmToDB(value));
        if (save) {
            PlayerPrefs.SetFloat(MusicVolumeKey, value);
            PlayerPrefs.Save();
        }
    }

    public float GetSoundVolume() {
        return GetAudioValue(SoundVolumeKey, "soundVol");
    }

    public void SetSoundVolume(float value, bool save = true) {
        MasterMixer.SetFloat("soundVol", NrmToDB(value));
        if (save) {
            PlayerPrefs.SetFloat(SoundVolumeKey, value);
            PlayerPrefs.Save();
        }
    }

    public bool GetScreenShake() {
        return screenShake;
    }

    public void SetScreenShake(bool enable) {
        PlayerPrefs.SetInt(ScreenShakeKey, (screenShake = enable) ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Muting writes −80 dB straight to the mixer and leaves the stored volumes alone, so unmuting
    /// restores them from the prefs or the mixer fallback.
    /// </summary>
    public void MuteOverride(bool mute) {
        if(!mute) {
            MasterMixer.SetFloat("musicVol", NrmToDB(GetMusicVolume()));
            MasterMixer.SetFloat("soundVol", NrmToDB(GetSoundVolume()));
        } else {
            MasterMixer.SetFloat("musicVol", -80f);
            MasterMixer.SetFloat("soundVol", -80f);
        }
    }

    public bool GetNotifications() {
        return notifications;
    }

    /// <summary>
    /// Asks for notification permission only when the setting is turned on.
    /// </summary>
    public void SetNotifications(bool enable) {
        PlayerPrefs.SetInt(NotificationsKey, (notifications = enable) ? 1 : 0);
        PlayerPrefs.Save();
        if (enable) {
            Notifications.RequestPermission();
        }
    }

    public bool GetBannerAds() {
        return bannerAds;
    }

    public void SetBannerAds(bool enable) {
        PlayerPrefs.SetInt(BannerKey, (bannerAds = enable) ? 1 : 0);
        PlayerPrefs.Save();
        var advertManager = Scene.Instance.AdvertManager;
        if(advertManager != null) {
            advertManager.SetBannerEnabled(bannerAds);
        }
    }

    public bool GetPowerSave() {
        return powerSave;
    }

    public void SetPowerSave(bool enable) {
        PlayerPrefs.SetInt(PowerSaveKey, (powerSave = enable) ? 1 : 0);
        PlayerPrefs.Save();
    }

    public bool GetDeveloperMode() {
        return developerMode;
    }

    /// <summary>
    /// Not written to PlayerPrefs, so it resets to false on every launch.
    /// </summary>
    public void SetDeveloperMode(bool enable) {
        developerMode = enable;
    }
}
