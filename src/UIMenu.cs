using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Pause menu page: slides the container in and out, fades a background and drives social buttons,
/// sparkles and the banner ad toggle.
/// </summary>
public class UIMenu : UIPage
{
	//==========[ INSPECTOR VARIABLES ]==========
	public UnityEngine.UI.Graphic[] Socials;

	/// <summary>
	/// Its offsets and scale are overwritten every LateUpdate, so manual layout changes here will
	/// not persist.
	/// </summary>
	public RectTransform Container;
	public Graphic Background;

	public Image[] Sparkles;
	/// <summary>
	/// Rest positions and right-vectors captured in Awake; sparkles drift from these each loop.
	/// </summary>
	private Vector3[] sparklePos, sparkleFwd;

	/// <summary>
	/// The UI element to display if banner ads are enabled.
	/// </summary>
	[Tooltip("The UI element to display if banner ads are enabled.")]
	public UnityEngine.UI.Image IMG_BannerAds;

	/// <summary>
	/// The UI element to display if banner ads are enabled.
	/// </summary>
	[Tooltip("The UI element to display if banner ads are enabled.")]
	public Text TXT_BannerAds;

	/// <summary>
	/// The colour for when banner ads are showing.
	/// </summary>
	[Tooltip("The colour for when banner ads are showing.")]
	public Color COL_BannerAdsImgActive = Color.white;

	/// <summary>
	/// The colour for when banner ads are not showing.
	/// </summary>
	[Tooltip("The colour for when banner ads are not showing.")]
	public Color COL_BannerAdsImgInactive = Color.white;

	/// <summary>
	/// Whether the player is logged in or not.
	/// </summary>
	[Tooltip("Whether the player is logged in or not.")]
	public Text TXT_LoginOrUName;

	//==========[ METHODS ]==========
	/// <summary>
	/// Activates the UI element.
	/// </summary>
	public override void Activate()
	{
		// Acquiring the scene.
		Scene scene = Singleton<Scene>.Instance;

		// The quality controller should respond to exit transition
		scene.TimeQuality.Require(0.3f + 0.8f, 0);

		// Notifying the animation handler.
		base.Activate();
	}

	/// <summary>
	/// Deactivate the UI element.
	/// </summary>
	public override void Deactivate()
	{
		// Acquiring the scene.
		Scene scene = Singleton<Scene>.Instance;

		// The quality controller should no longer respond to exit transition, promoting better graphics.
		scene.TimeQuality.Require(0.3f, 0);

		// Notifying the animation handler.
		Deactivate_NoDisable();
	}

	//==========
	// Quickly disables the element.
	public override void Disable()
	{
		// Clear the opaque-UI flag before disabling, as LateUpdate stops running once the object
		// is off and would never clear it.
		var scn = Singleton<Scene>.Instance;
		var cam = scn.CameraManager;

		// Deactivating the camera.
		cam.NotifyOpaqueUI(this, false);

		// Disabling the GameObject.
		base.Disable();
	}

	//==========
	// Monobehaviour methods.
	void Awake()
	{
		// Calling the base awake method.
		base.Awake();

		// Chaching the arrays.
		this.sparklePos = new Vector3[this.Sparkles.Length];
		// Both arrays match Sparkles in length; Sparkles must not change size after Awake.
		this.sparkleFwd = new Vector3[this.Sparkles.Length];

		for (int i = 0; i < this.Sparkles.Length; i++)
		{
			this.sparklePos[i] = Sparkles[i].transform.localPosition;
			this.sparkleFwd[i] = Sparkles[i].transform.right;
		}
	}

	public void Update()
	{
		//==========[ STATE MANAGEMENT ]==========
		// Deactivating if too long has passed.
		if (!this.IsActive && TimeSinceDeactivation > 0.3f)
		{
			// Waits for the 0.3 s exit animation to finish before disabling.
			Disable();
		}

		// Changing login name.
		if (this.TXT_LoginOrUName != null)
		{
			// Getting if the user is logged in.
			bool isLoggedIn = GPGames._IsLoggedIn;

			// Changing the login panel based on login state.
			this.TXT_LoginOrUName.text = isLoggedIn ? GPGames.Instance.Username : "Login";
		}
	}

	/// <summary>
	/// Every tween here lasts 0.3 s, matching the delay Update waits before Disable.
	/// </summary>
	public void LateUpdate()
	{
		//==========[ ENTER/LEAVE ANIM ]==========
		// Transitioning the container position.
		Container.offsetMax = Container.offsetMax.OY(
			IsActive
			? Easing.PowerOut(1160f, 0f, 3f, Mathf.InverseLerp(0f, 0.3f, this.TimeSinceActivation))
			: Easing.PowerIn(0f, 1160f, 3f, Mathf.InverseLerp(0f, 0.3f, this.TimeSinceDeactivation))
		);

		// Top and bottom offsets differ (1160 and -1300) so the panel travels fully off screen in
		// both directions.
		Container.offsetMin = Container.offsetMin.OY(
			IsActive
			? Easing.PowerOut(-1300f, 0f, 3f, Mathf.InverseLerp(0f, 0.3f, this.TimeSinceActivation))
			: Easing.PowerIn(0f, -1300f, 3f, Mathf.InverseLerp(0f, 0.3f, this.TimeSinceDeactivation))
		);

		// Changing the scale of this container.
		this.Container.localScale = Vector3.one / (

			IsActive
			? Easing.PowerOut(0.5f, 1f, 3f, Mathf.InverseLerp(0f, 0.3f, this.TimeSinceActivation))
			: Easing.PowerIn(1f, 0.5f, 3f, Mathf.InverseLerp(0f, 0.3f, this.TimeSinceDeactivation))
		);

		// Changing the alpha of the background.
		float alpha = (

			IsActive
			? Easing.PowerIn(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.1f, TimeSinceActivation))
			: Easing.PowerInOut(1f, 0f, 3f, Mathf.InverseLerp(0.1f, 0.3f, TimeSinceDeactivation))
		);

		// Adjusting the background colour
		Background.color = Background.color.SetA(alpha);

		// Notifying the camera to apply fog.
		Singleton<Scene>.Instance.CameraManager.NotifyOpaqueUI(this, alpha >= 0.95f);

		// Transitioning the alpha of the social container.
		float socialTransition = TimeSinceActivation;
		// Socials must hold at least one element; the first one pops in between 0.2 and 1.2 s
		// after opening.
		this.Socials[0].transform.localScale = Vector3.one * Easing.BubbleEase2(0f, 1f, 0.2f, 5, Mathf.InverseLerp(0.2f, 1.2f, socialTransition));
		// The remaining socials slide out to either side, element 1 to the left and the rest to
		// the right, by 300 units over 0.7–1.2 s.
		for (int i = 1; i < this.Socials.Length; i++)
		{
			Graphic graph = this.Socials[i];
			float transition = Mathf.InverseLerp(0.7f, 1.2f, socialTransition);

			// The button is hidden until its slide begins.
			graph.gameObject.SetActive(transition > 0f);

			// Transitioning the container.
			var tr = Socials[i].transform;
			var pos = tr.localPosition;
			pos.x = Easing.PowerOut(0, 300 * (i == 1 ? -1 : 1), 5, transition);
			tr.localPosition = pos;
			tr.localScale = Vector3.one * Easing.PowerOut(0.5f, 1f, 2f, transition);
		}

		//==========[ SETTINGS ]==========
		Settings settings = Singleton<Scene>.Instance.Settings;

		//==========
		// Banner Ads icon.
		if (this.IMG_BannerAds != null)
		{
			// Refreshed every frame so a toggle made anywhere shows up immediately.
			this.IMG_BannerAds.color = !settings.GetBannerAds() ? this.COL_BannerAdsImgInactive : this.COL_BannerAdsImgActive;
		}
		// Banner Ads text.
		if (this.TXT_BannerAds != null)
		{
			this.TXT_BannerAds.text = !settings.GetBannerAds() ? "关闭" : "打开";
		}
		// Sparkles
		for (int i = 0; i < Sparkles.Length; i++)
		{
			// Each sparkle has its own loop length, e.g. sparkle 2 repeats every 6.2 s, so they
			// drift out of step.
			float time = Time.time % (5 + i * i * 0.3f);
			var img = Sparkles[i];
			// Fades in over 0.5 s and then out by 4 s; the rest of the loop stays invisible.
			img.color = img.color.SetA(time >= 0.5f ? Easing.PowerOut(1f, 0f, 2f, Mathf.InverseLerp(0.5f, 4f, time)) : Easing.PowerIn(0f, 1f, 2, Mathf.InverseLerp(0, 0.5f, time)));

			RectTransform rect = img.rectTransform;
			rect.localRotation = Quaternion.AngleAxis((180f) * time * (1 + i * 0.2f), Vector3.forward);
			rect.localPosition = sparklePos[i] + sparkleFwd[i] * (time * 14);
		}
	}

	//==========[ CALLBACKS ]==========
	/// <summary>
	/// Resumes the game after the menu has been closed.
	/// </summary>
	public void Resume()
	{
		// Closing goes through the page manager rather than Deactivate, so the manager's page
		// stack stays consistent.
		Manager.SendBack();
	}

	//==========
	/// <summary>
	/// Toggles banner ads.
	/// </summary>
	public void ToggleBannerAds()
	{
		Settings settings = Singleton<Scene>.Instance.Settings;
		settings.SetBannerAds(!settings.GetBannerAds());
	}

	//==========
	// Online functions.

	/// <summary>
	/// Logs the user in.
	/// </summary>
	public void OpenLogin()
	{
		// Logging out, with prompt.
		if (GPGames.Instance.IsLoggedIn)
		{
			// Logging out asks for confirmation first; logging in happens straight away.
			Singleton<Game>.Instance.ShowConfirm("Logout?", "Would you like to logout of " + GPGames.Instance.Username + "?", result =>
			{
				// Forcing a logout.
				if(result)
				{
					GPGames.Instance.Logout();
				}
			});
		}

		// Forcing a login.
		else
		{
			// The false argument is passed to GPGames.Login for an interactive login from the
			// menu.
			GPGames.Instance.Login(false);
		}
	}

	/// <summary>
	/// Opens achievements.
	/// </summary>
	public void OpenAchievements()
	{
		// Opening achievements page.
		GPGames.Instance.ShowAchievementsUI();
	}

	/// <summary>
	/// Opens leaderboards.
	/// </summary>
	public void OpenLeaderboard()
	{
		// Opening leaderboards page.
		GPGames.Instance.ShowLeaderboardsUI(null);
	}

	/// <summary>
	/// Opens cloud save.
	/// </summary>
	public void OpenCloud()
	{
		// The cloud button enables cloud save on the persistence layer instead of opening a page.
		Singleton<Scene>.Instance.Persistence.EnableCloudSave();
	}

	/// <summary>
	/// Opens More Games.
	/// </summary>
	public void OpenMore()
	{
		// The link tasks share Currency values with resources, and the URL is looked up from that
		// value.
		OpenTask(Currency.MoreGames);
	}

	/// <summary>
	/// Opens Review Games.
	/// </summary>
	public void OpenReview()
	{
		OpenTask(Currency.Review);
	}

	/// <summary>
	/// Opens Facebook.
	/// </summary>
	public void OpenFacebook()
	{
		OpenTask(Currency.Facebook);
	}

	/// <summary>
	/// Opens Twitter.
	/// </summary>
	public void OpenTwitter()
	{
		OpenTask(Currency.Twitter);
	}
	
	/// <summary>
	/// Opens Shark Jump.
	/// </summary>
	public void OpenSharkJump()
	{
		OpenTask(Currency.SharkJump);
	}

	/// <summary>
	/// Opens a website.
	/// </summary>
	private void OpenTask(Currency task)
	{
		// Opening a URL.
		string url = Game.GetPaymentURL(task);
		// The analytics event is sent even when the URL could not be opened.
		Game.InvokeURL(url);

		// Tracking event.
		Analytics.CustomEvent("url", new System.Collections.Generic.Dictionary<string, object>()
		{
			{"type", task.ToString()},
			{"source", "menu"}
		});
	}
}
