/*
 * Exposes Google Play Games login, achievement, leaderboard and cloud-save calls through one
 * static instance. _IsLoggedIn, IsLoggedIn and HasCloudSave return false. Login and WhenLogIn
 * answer their callbacks with false at once, and the achievement and leaderboard setters return
 * false, so callers see a signed-out state.
 */
using GooglePlayGames;
using System;
using UnityEngine;

///<summary>
///Google Play service分控制中枢。sigleton因為Awake執行順序不可靠。
///</summary>
public class GPGames : MonoBehaviour
{
	public Action<bool> OnLogin;
	private static GooglePlayGames.PlayGamesPlatform pgpinstance;
	private float loggingInTime = 0f;
	private static bool hasCloudSave = false;
	private static GPGames instance;
	public GPGames()
	{
		instance = this;
	}
	public static bool _IsLoggedIn
	{
		get
		{
			return false;
		}
	}
	public bool IsLoggedIn
	{
		get
		{
			return false;
		}
	}
	public string Username
	{
		get
		{
			if (pgpinstance != null && pgpinstance.localUser != null)
			{
				return pgpinstance.localUser.userName;
			}
			return string.Empty;
		}
	}
	public bool HasCloudSave
	{
		get
		{
			return false;
		}
	}
	public bool IsLoggingIn
	{
		get; private set;
	}
	/// <summary>
	/// Measured from the last Login call; before any call loggingInTime is 0, so this equals
	/// Time.time.
	/// </summary>
	public float TimeSinceLoggingIn
	{
		get
		{
			return Time.time - this.loggingInTime;
		}
	}
	public static GPGames Instance
	{
		get
		{
			return instance;
		}
	}
	public void Start()
	{
	}
	public static void BeginPreload()
	{
	}
	private static void RequireGPGames()
	{
	}
	public void Init1()
	{
	}
	private void Init2()
	{
	}
	public void Login(bool silent = false, Action<bool> callback = null)
	{
		this.IsLoggingIn = false;
		loggingInTime = Time.time;
		if (callback != null) callback(false);
	}
	public void Logout()
	{
		// Logout only raises OnLogin with false and changes no other state.
		this.NotifySignedIn(false);
	}
	public bool TriggerAchievement(string achievement)
	{
		return false;
	}
	public bool SetAchievementProgress(string achievement, double progress)
	{
		return false;
	}
	public void ShowAchievementsUI()
	{
	}
	public void ShowLeaderboardsUI(string board)
	{
	}
	public bool SetLeaderboard(string leaderboardId, long value)
	{
		return false;
	}
	private void LoginInCallback(bool signedIn)
	{
		this.NotifySignedIn(this.IsLoggedIn);
	}
	private void NotifySignedIn(bool signedIn)
	{
		// Nothing happens when no OnLogin subscriber is registered.
		if (OnLogin != null) OnLogin(signedIn);
	}
	public void WhenLogIn(Action<bool> action)
	{
		action(false);
	}
	public void ClearGame(Action<bool> result)
	{
		if (result != null) result(false);
	}
}
