using UnityEngine;
using UnityEngine.Audio;

namespace Example
{
	/// <summary>
	/// Blank placeholders where the scene would hold art: sprites, meshes, materials, clips, the mixer.
	/// </summary>
	public static class Art
	{
		public static Sprite Sprite(string name)
		{
			var sprite = UnityEngine.Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		public static Material Material(string name)
		{
			var material = new Material(Shader.Find("Standard"));
			material.name = name;
			return material;
		}

		public static AudioClip Clip(string name)
		{
			return AudioClip.Create(name, 44100, 1, 44100, false);
		}

		public static AudioMixer Mixer(string name)
		{
			var mixer = new AudioMixer();
			mixer.name = name;
			return mixer;
		}

		public static AudioMixerSnapshot Snapshot(AudioMixer mixer, string name)
		{
			return mixer.FindSnapshot(name);
		}

		/// <summary>
		/// An object drawn with a blank mesh and material.
		/// </summary>
		public static GameObject MeshObject(string name, Transform parent)
		{
			var go = SceneKit.Obj(name, parent);
			var mesh = new Mesh();
			mesh.name = name;
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = Material(name);
			return go;
		}
	}
}
