// Stand-in for UnityEngine.SceneManagement and AsyncOperation: scenes are made by builders the start registers (RegisterBuilder, not Unity API) and loaded by name or build index.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1f : 0f; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly int handle;

		internal Scene(int handle) { this.handle = handle; }

		internal int Handle { get { return handle; } }

		public string name { get { return SceneManager.Find(handle)?.name; } }
		public int buildIndex { get { return SceneManager.Find(handle)?.buildIndex ?? -1; } }
		public bool isLoaded { get { return SceneManager.Find(handle)?.isLoaded ?? false; } }
	}

	/// <summary>
	/// Loading runs the scene's builder: at the start of the next frame for the async loads (and for
	/// LoadScene called during a frame), at once for LoadScene called between frames. Objects made
	/// while the builder runs belong to that scene and wake together when it ends; then the scene is
	/// loaded. Single mode first destroys every object not kept by DontDestroyOnLoad.
	/// </summary>
	public static class SceneManager
	{
		internal const int DontDestroyOnLoadHandle = -1;

		internal sealed class SceneData
		{
			public int handle;
			public string name;
			public int buildIndex;
			public bool isLoaded;
		}

		sealed class Builder
		{
			public int buildIndex;
			public string name;
			public Action build;
		}

		static readonly List<Builder> builders = new List<Builder>();
		static readonly List<SceneData> scenes = new List<SceneData>();
		static readonly List<Action> pending = new List<Action>();
		static int lastHandle;
		static SceneData active;
		static SceneData building;

		/// <summary>
		/// Not Unity API: how the scene with this build index and name is made.
		/// </summary>
		public static void RegisterBuilder(int buildIndex, string name, Action build)
		{
			builders.RemoveAll(b => b.buildIndex == buildIndex);
			builders.Add(new Builder { buildIndex = buildIndex, name = name, build = build });
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return Begin(builders.FindLast(b => b.name == sceneName), "'" + sceneName + "'", mode, false);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return Begin(builders.FindLast(b => b.buildIndex == sceneBuildIndex), "with build index " + sceneBuildIndex, mode, false);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			Begin(builders.FindLast(b => b.buildIndex == sceneBuildIndex), "with build index " + sceneBuildIndex, LoadSceneMode.Single, !Engine.inFrame);
		}

		public static void LoadScene(string sceneName)
		{
			Begin(builders.FindLast(b => b.name == sceneName), "'" + sceneName + "'", LoadSceneMode.Single, !Engine.inFrame);
		}

		/// <summary>
		/// Destroys the scene's root objects (at the start of the next frame when called during one).
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			SceneData data = Find(scene.Handle);
			if (data == null || !data.isLoaded || data.handle == DontDestroyOnLoadHandle)
				throw new ArgumentException("Scene to unload is invalid");
			var op = new AsyncOperation();
			Action unload = () =>
			{
				foreach (Transform root in Engine.roots.ToArray())
					if (root.gameObjectInternal.sceneHandle == data.handle) Object.DestroyImmediate(root.gameObjectInternal);
				data.isLoaded = false;
				scenes.Remove(data);
				if (active == data) active = scenes.Find(s => s.isLoaded && s.handle != DontDestroyOnLoadHandle);
				op.isDone = true;
			};
			if (Engine.inFrame) pending.Add(unload);
			else unload();
			return op;
		}

		public static Scene GetSceneByName(string name)
		{
			SceneData data = scenes.Find(s => s.name == name);
			return new Scene(data == null ? 0 : data.handle);
		}

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			SceneData data = scenes.Find(s => s.buildIndex == buildIndex && s.handle != DontDestroyOnLoadHandle);
			return new Scene(data == null ? 0 : data.handle);
		}

		static AsyncOperation Begin(Builder builder, string what, LoadSceneMode mode, bool now)
		{
			if (builder == null)
			{
				Debug.LogError("Scene " + what + " couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			var data = new SceneData { handle = ++lastHandle, name = builder.name, buildIndex = builder.buildIndex };
			scenes.Add(data);
			var op = new AsyncOperation();
			Action load = () =>
			{
				Load(builder, data, mode);
				op.isDone = true;
			};
			if (now) load();
			else pending.Add(load);
			return op;
		}

		static void Load(Builder builder, SceneData data, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (Transform root in Engine.roots.ToArray())
				{
					GameObject go = root.gameObjectInternal;
					if (go.sceneHandle != DontDestroyOnLoadHandle && !go.destroyed) Object.DestroyImmediate(go);
				}
				foreach (SceneData s in scenes.ToArray())
				{
					if (s == data || s.handle == DontDestroyOnLoadHandle) continue;
					s.isLoaded = false;
					scenes.Remove(s);
				}
				active = data;
				Time.MarkLevelLoad();
			}

			SceneData outer = building;
			building = data;
			Lifecycle.suspended++;
			try
			{
				builder.build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				Lifecycle.suspended--;
				building = outer;
			}
			data.isLoaded = true;
			if (Lifecycle.suspended == 0)
				foreach (Transform root in Engine.roots.ToArray())
					if (!root.gameObjectInternal.destroyed) Lifecycle.Refresh(root.gameObjectInternal);
		}

		internal static void ProcessPending()
		{
			Action[] due = pending.ToArray();
			pending.Clear();
			foreach (Action action in due) action();
		}

		internal static SceneData Find(int handle)
		{
			if (handle == DontDestroyOnLoadHandle && scenes.Find(s => s.handle == handle) == null)
				scenes.Add(new SceneData { handle = handle, name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true });
			return scenes.Find(s => s.handle == handle);
		}

		/// <summary>
		/// The scene being built, else the active one (an untitled scene when none is loaded).
		/// </summary>
		internal static int HandleForNewObject()
		{
			if (building != null) return building.handle;
			if (active == null)
			{
				active = new SceneData { handle = ++lastHandle, name = "", buildIndex = -1, isLoaded = true };
				scenes.Add(active);
			}
			return active.handle;
		}

		internal static void Reset()
		{
			builders.Clear();
			scenes.Clear();
			pending.Clear();
			active = null;
			building = null;
		}
	}
}
