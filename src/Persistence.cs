using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the game at start and saves it. The local save is the Serializer bytes (version byte, then
/// Game.Serialize) kept as base64 in PlayerPrefs. When cloud saving is allowed the same bytes also
/// go to a CloudQuery; a cloud save that is not the one this install last synced with is shown
/// against the local one in DLG_CloudConflict.
/// </summary>
public class Persistence : MonoBehaviour
{
	public const string PPKey_Save = "SAV_Local";
	public const string PPKey_Channel = "SAV_Channel";
	public const string PPKey_CloudAllow = "SAV_CloudAllow";
	/// <summary>
	/// The save this install last sent to or took from the cloud.
	/// </summary>
	public const string PPKey_CloudSync = "SAV_CloudSync";

	/// <summary>
	/// The "no cloud data" value a CloudQuery loads.
	/// </summary>
	public static readonly byte[] EmptyBytes = new byte[0];

	public class CloudSaveState
	{
		/// <summary>
		/// Kept in PlayerPrefs, so the choice outlives a restart.
		/// </summary>
		public bool AllowSave
		{
			get { return PlayerPrefs.GetInt(PPKey_CloudAllow, 0) != 0; }
			set
			{
				PlayerPrefs.SetInt(PPKey_CloudAllow, value ? 1 : 0);
				PlayerPrefs.Save();
			}
		}
	}

	[NonSerialized]
	public CloudSaveState CloudSave = new CloudSaveState();

	public DLG_CloudConflict DLG_CloudConflict;

	private readonly CloudQuery cloudQuery = new CloudQuery_PP();
	/// <summary>
	/// A cloud load or conflict is pending; no upload may replace the cloud save meanwhile.
	/// </summary>
	private bool cloudBusy;
	private bool saveDue;
	/// <summary>
	/// Set once the save has been cleared or replaced for a scene reload, so this scene's game is
	/// not written over it.
	/// </summary>
	private bool saveBlocked;
	/// <summary>
	/// The local save could not be loaded (unreadable or of a newer version).
	/// </summary>
	private bool isLocalCorrupt;

	/// <summary>
	/// Id of this install, written into every save from version 2 on. Made once and kept in
	/// PlayerPrefs.
	/// </summary>
	public static string ChannelId
	{
		get
		{
			string id = PlayerPrefs.GetString(PPKey_Channel, string.Empty);
			if (id.Length == 0)
			{
				id = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(PPKey_Channel, id);
				PlayerPrefs.Save();
			}
			return id;
		}
	}

	public void Update()
	{
		// CloudQuery_PP answers only through this.
		CloudQuery_PP.UpdateQueries();
	}

	public void LateUpdate()
	{
		if (saveDue)
			PerformSave(false, false);
	}

	//////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Reads the local save into the game. A missing, unreadable or newer save leaves the game
	/// unloaded (UpdateTime MinValue), so Scene.Start begins a new one.
	/// </summary>
	public void LoadGame(Game game)
	{
		string saved = PlayerPrefs.GetString(PPKey_Save, string.Empty);
		if (saved.Length > 0)
		{
			byte[] data = FromBase64(saved);
			GameMeta meta = ReadMeta(data);
			if (meta.Incompatible)
			{
				isLocalCorrupt = true;
				Debug.LogWarning("Save of version " + meta.SerialVersion + " refused; this version reads up to " + Game.SerialVersion + ".");
			}
			else if (meta.IsCorrupt || !Read(data, game))
			{
				isLocalCorrupt = true;
				Debug.LogWarning("Save unreadable; a new game starts.");
			}
			else
			{
				game.NotifyGameStart(true);
				game.Achievements.NotifyLoad();
			}
		}

		TryLoadCloud(game, false);
	}

	/// <summary>
	/// A save becomes due; it is made at the next LateUpdate.
	/// </summary>
	public void NotifySaveAction()
	{
		saveDue = true;
	}

	/// <summary>
	/// On pause (and quit): the local save, and the cloud one unless quitting.
	/// </summary>
	public void AttemptSaveGame(bool isQuit)
	{
		PerformSave(true, isQuit);
	}

	/// <summary>
	/// Writes the local save. With cloud, and cloud saving allowed, the save is also sent to the
	/// cloud, except when quitting, since the reply would never arrive. Due saves (NotifySaveAction)
	/// are local only.
	/// </summary>
	public void PerformSave(bool cloud, bool isQuit)
	{
		saveDue = false;
		Game game = Singleton<Game>.Instance;
		// As Scene does before a pause save, a game not started yet is not saved.
		if (saveBlocked || !game.IsLoaded())
			return;

		GameMeta meta = new GameMeta();
		byte[] data = Write(game, ref meta);
		string saved = Convert.ToBase64String(data);
		PlayerPrefs.SetString(PPKey_Save, saved);
		PlayerPrefs.Save();

		if (cloud && !isQuit && CloudSave.AllowSave && !cloudBusy)
		{
			PlayerPrefs.SetString(PPKey_CloudSync, saved);
			PlayerPrefs.Save();
			cloudQuery.Save(data, meta, success => {
				if (!success)
					Debug.LogWarning("Cloud save failed.");
			});
		}
	}

	/// <summary>
	/// For a restart: removes the save. Other keys stay, among them the TIK_PCount_ purchase counts.
	/// </summary>
	public void Clear()
	{
		saveBlocked = true;
		saveDue = false;
		PlayerPrefs.DeleteKey(PPKey_Save);
		PlayerPrefs.Save();
	}

	//////////////////////////////////////////////////////////////////////////
	// Cloud

	/// <summary>
	/// The menu's cloud button: after a login, the cloud save is loaded and cloud saving turned on.
	/// </summary>
	public void EnableCloudSave()
	{
		if (!GPGames._IsLoggedIn)
		{
			GPGames.Instance.Login(false, loggedIn => {
				if (loggedIn)
					TryLoadCloud(Singleton<Game>.Instance, true);
			});
		}
		else
		{
			TryLoadCloud(Singleton<Game>.Instance, true);
		}
	}

	public void DisallowCloud(string reason)
	{
		CloudSave.AllowSave = false;
		Debug.Log("Cloud save off: " + reason);
	}

	/// <summary>
	/// The local save goes on on its own: it no longer follows the cloud save, so turning the cloud
	/// on again compares the two.
	/// </summary>
	public void ForkLocal()
	{
		PlayerPrefs.DeleteKey(PPKey_CloudSync);
		PerformSave(false, false);
	}

	/// <summary>
	/// Loads the cloud save and compares it with the local one. With enable, cloud saving is turned
	/// on once they agree or the player has chosen; without it (the check at start) nothing happens
	/// unless cloud saving is already on.
	/// </summary>
	public void TryLoadCloud(Game game, bool enable)
	{
		if ((!enable && !CloudSave.AllowSave) || cloudBusy || saveBlocked)
			return;

		cloudBusy = true;
		cloudQuery.Begin(ready => {
			if (!ready)
			{
				cloudBusy = false;
				DisallowCloud("Cloud unavailable.");
				return;
			}
			cloudQuery.Load(data => NotifyCloudLoaded(game, data));
		});
	}

	private void NotifyCloudLoaded(Game game, byte[] data)
	{
		// No cloud save yet, or the one this install last synced with a usable local save: the local
		// save goes on and is sent.
		if (data.Length == 0 || (!isLocalCorrupt && Convert.ToBase64String(data) == PlayerPrefs.GetString(PPKey_CloudSync, string.Empty)))
		{
			cloudBusy = false;
			CloudSave.AllowSave = true;
			PerformSave(true, false);
			return;
		}

		GameMeta cloud = ReadMeta(data);
		GameMeta local = game.GetGameMeta();
		local.IsCorrupt = isLocalCorrupt;

		// The dialog reports Cancel on any later Hide too, so only the first answer counts.
		bool answered = false;
		DLG_CloudConflict.InitialiseAndShow(local, cloud, result => {
			if (answered)
				return;
			answered = true;
			NotifyConflictResult(result, cloud, data);
		});
	}

	private void NotifyConflictResult(DLG_CloudConflict.Results result, GameMeta cloud, byte[] data)
	{
		cloudBusy = false;
		switch (result)
		{
			case DLG_CloudConflict.Results.Local:
				// The local save replaces the cloud one.
				CloudSave.AllowSave = true;
				PerformSave(true, false);
				break;

			case DLG_CloudConflict.Results.Cloud:
				if (cloud.IsCorrupt || cloud.Incompatible)
				{
					DisallowCloud("Cloud save cannot be loaded.");
					break;
				}
				// The cloud save replaces the local one. Loading it over the running game would keep
				// state the save does not hold, so the scene is loaded again and reads it at start.
				CloudSave.AllowSave = true;
				string saved = Convert.ToBase64String(data);
				PlayerPrefs.SetString(PPKey_Save, saved);
				PlayerPrefs.SetString(PPKey_CloudSync, saved);
				PlayerPrefs.Save();
				saveBlocked = true;
				SceneManager.LoadScene(0);
				break;

			default:
				DisallowCloud("Cloud conflict not resolved.");
				break;
		}
	}

	//////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// The meta of a save, read without a game. IsCorrupt when it cannot be read; a newer version is
	/// not read past its header.
	/// </summary>
	public static GameMeta ReadMeta(byte[] data)
	{
		GameMeta meta = new GameMeta();
		try
		{
			Serializer serializer = new Serializer(new MemoryStream(data), false);
			meta.SerialVersion = serializer.Version;
			if (!meta.Incompatible)
				Game.Serialize(serializer, null, ref meta);
		}
		catch (Exception e)
		{
			meta.IsCorrupt = true;
			Debug.LogWarning("Save unreadable: " + e.Message);
		}
		return meta;
	}

	/// <summary>
	/// Reads a save into the game. On failure the game is left unloaded (UpdateTime MinValue).
	/// </summary>
	private static bool Read(byte[] data, Game game)
	{
		try
		{
			GameMeta meta = new GameMeta();
			Game.Serialize(new Serializer(new MemoryStream(data), false), game, ref meta);
			return true;
		}
		catch (Exception e)
		{
			game.BeginLoading(false);
			game.UpdateTime = DateTime.MinValue;
			Debug.LogWarning("Save unreadable: " + e.Message);
			return false;
		}
	}

	private static byte[] Write(Game game, ref GameMeta meta)
	{
		MemoryStream stream = new MemoryStream();
		Game.Serialize(new Serializer(stream, true), game, ref meta);
		return stream.ToArray();
	}

	private static byte[] FromBase64(string text)
	{
		try
		{
			return Convert.FromBase64String(text);
		}
		catch (FormatException)
		{
			return EmptyBytes;
		}
	}
}
