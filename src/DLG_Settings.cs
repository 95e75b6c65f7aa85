/*
 * Drives the settings dialog: on activation it copies stored volumes and player flags from
 * Scene.Settings into the sliders and toggles, and each change handler writes the new value back.
 * Flag handlers send an analytics event only when the value really changes. Each toggle handler
 * also reports a fixed index to NotifyTapItem, and entering a set tap sequence shows the hidden
 * code field. LateUpdate animates the reset control, hides the object shortly after deactivation,
 * checks the code field and mirrors the cloud-save state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;


public class DLG_Settings : DialogBox
{
	public Slider SLD_MusicVolume;
	public Slider SLD_SoundVolume;
	public Toggle TGL_ScreenShake;
	public Toggle TGL_BannerNotif;
	public Toggle TGL_BannerAds;
	public Toggle TGL_Power;
	public Toggle TGL_Cloud;
	public InputField INPUT_Code;
	public RectTransform RT_Reset;
	public Button BTN_Reset;


	public override void Activate()
	{
		base.Activate();

		// Retrieve media settings
		if (SLD_MusicVolume != null) SLD_MusicVolume.value = Singleton<Scene>.Instance.Settings.GetMusicVolume();
		if (SLD_SoundVolume != null) SLD_SoundVolume.value = Singleton<Scene>.Instance.Settings.GetSoundVolume();

		// Retrieve player settings
		if (TGL_ScreenShake != null) TGL_ScreenShake.isOn = Singleton<Scene>.Instance.Settings.GetScreenShake();
		if (TGL_BannerNotif != null) TGL_BannerNotif.isOn = Singleton<Scene>.Instance.Settings.GetNotifications();
		if (TGL_BannerAds != null) TGL_BannerAds.isOn = Singleton<Scene>.Instance.Settings.GetBannerAds();
		if (TGL_Power != null) TGL_Power.isOn = Singleton<Scene>.Instance.Settings.GetPowerSave();

		// Updates the time scale - SAFEGUARD
		Singleton<Scene>.Instance.TimeQuality.Require(0.5f, 0f);

		#region Tap Notif
		// Setting isOn on the toggles above can fire their change handlers; those compare against
		// the stored value and so send no analytics, and resetting here afterwards keeps those
		// programmatic changes out of the tap sequence.
		tapProgress = 0;
		#endregion
	}

	public override void Deactivate()
	{
		// Updates the time scale - SAFEGUARD
		Singleton<Scene>.Instance.TimeQuality.Require(0.5f, 0f);
		// The object is left active here so the dialog can finish closing; LateUpdate turns it off
		// once 0.15 seconds have passed since deactivation.
		Deactivate_NoDisable();
	}

	public void LateUpdate()
	{
		base.LateUpdate();

		if (RT_Reset != null) {
			// The reset control grows from scale 0 to 1 with a power-out ease between 1.0 and 1.7
			// seconds after activation; at 1.35 seconds the ease input is 0.5.
			RT_Reset.transform.localScale = Vector3.one * Easing.PowerOut(0f, 1f, 6f, Mathf.InverseLerp(1.0f, 1.7f, TimeSinceActivation));
		}

		if (!IsActive && TimeSinceDeactivation > 0.15f) {
			gameObject.SetActive(false);
		}

		#region Code Apply
		// Polled every frame while the field is visible; when UITTech.CheckCodeField returns true
		// for the typed text, the field is emptied.
		if (INPUT_Code != null && INPUT_Code.isActiveAndEnabled && UITTech.CheckCodeField(INPUT_Code.text, null)) {
			INPUT_Code.text = string.Empty;
		}
		#endregion

		#region Persistence
		// Pull persistence setting
		if (TGL_Cloud != null) TGL_Cloud.isOn = Singleton<Scene>.Instance.Persistence.CloudSave.AllowSave;
		#endregion
	}

	public void Reset()
	{
		Singleton<Scene>.Instance.RestartGame();
	}

	#region Media
	public void MusicVolume_Changed(float value)
	{
		Singleton<Scene>.Instance.Settings.SetMusicVolume(value, true);
	}

	public void SoundVolume_Changed(float value)
	{
		Singleton<Scene>.Instance.Settings.SetSoundVolume(value, true);
	}
	#endregion

	#region Player Controls
	public void ScreenShake_Changed(bool value)
	{
		// Compared before the setter runs, so re-applying the stored value sends no event.
		if (Singleton<Scene>.Instance.Settings.GetScreenShake() != value)
		{
			Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "sshake" }, { "value", value } });
		}

		Singleton<Scene>.Instance.Settings.SetScreenShake(value);
		NotifyTapItem(0);
	}

	public void BannerAds_Changed(bool value)
	{
		if (Singleton<Scene>.Instance.Settings.GetBannerAds() != value)
		{
			Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "bannerads" }, { "value", value } });
		}

		Singleton<Scene>.Instance.Settings.SetBannerAds(value);
		NotifyTapItem(1);
	}

	public void Notifications_Changed(bool value)
	{
		if (Singleton<Scene>.Instance.Settings.GetNotifications() != value)
		{
			Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "notificationa" }, { "value", value } });
		}

		Singleton<Scene>.Instance.Settings.SetNotifications(value);
		NotifyTapItem(2);
	}

	public void PowerSave_Changed(bool value)
	{
		if (Singleton<Scene>.Instance.Settings.GetPowerSave() != value)
		{
			Analytics.CustomEvent("setting", new Dictionary<string, object> { { "type", "power" }, { "value", value } });
		}

		Singleton<Scene>.Instance.Settings.SetPowerSave(value);
		NotifyTapItem(3);
	}
	#endregion

	#region Cloud Save
	/// <summary>
	/// If cloud saving is allowed, this turns it off and forks a local save; otherwise it logs in
	/// first, and only once logged in does it try to load the cloud save.
	/// </summary>
	public void CloudSave_Click()
	{
		var persistence = Singleton<Scene>.Instance.Persistence;
		if (persistence.CloudSave.AllowSave)
		{
			persistence.DisallowCloud("User selection.");
			persistence.ForkLocal();
		}
		else if (!GPGames._IsLoggedIn)
		{
			GPGames.Instance.Login(false, null);
		}
		else
		{
			persistence.TryLoadCloud(Singleton<Game>.Instance, true);
		}

		NotifyTapItem(4);
	}
	#endregion



	#region Tap Notify
	private int								tapProgress;
	private int[]							tapPattern = { 0, 2, 3, 2, 3, 2, 0, 0, 0 };
	/// <summary>
	/// Each call advances tapProgress only if v matches the next pattern entry, and any miss
	/// restarts from zero without counting the miss: tapping 0 then 0 gives 1 and then 0, because
	/// pattern[1] is 2.
	/// </summary>
	private void NotifyTapItem(int v)
	{
		if (tapProgress < tapPattern.Length && tapPattern[tapProgress] == v) {
			tapProgress++;
		} else {
			tapProgress = 0;
		}

		// After all nine matches the field is shown; the next tap resets progress, but the field
		// stays active.
		if (tapProgress >= tapPattern.Length)
		{
			INPUT_Code.gameObject.SetActive(true);
		}
	}
	#endregion
}
