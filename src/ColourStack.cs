/*
 * Fades a stack of timed tints over a starting colour taken in Awake from a UI Graphic, a
 * CanvasGroup's alpha or a renderer's material. AddInstance queues a tint and wakes the component.
 * LateUpdate rebuilds the colour from that start every frame, drops expired tints, and puts the
 * object back to sleep once none remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ColourStack : MonoBehaviour
{
	#region Structures, Enums

	[Serializable]
	public class Instance
	{
		public float StartTime;
		public float Duration;
		public float InFade;
		public float OutFade;
		public Color Tint;
	}

	[Serializable]
	public struct ColourMaskData
	{
		public bool Alpha;
		public bool RGB;
	}

	#endregion

	#region Variables

	private Graphic graphic;
	private CanvasGroup group;
	private Material material;
	private Color initialTint;
	private readonly List<Instance> instances = new List<Instance>();
	public Color PostTint = Color.white;
	public ColourMaskData ColourMask = new ColourMaskData {Alpha = true, RGB = true};
	public bool DisableGO = true;

	#endregion

	#region Methods

	public void Awake()
	{
		graphic = GetComponent<Graphic>();
		if (graphic != null)
		{
			initialTint = graphic.color;
		}
		else
		{
			group = GetComponent<CanvasGroup>();
			if (group != null)
			{
				// A CanvasGroup carries only alpha, so the RGB part of the start colour is black
				// and only alpha is written back.
				initialTint = new Color(0f, 0f, 0f, group.alpha);
			}
			else
			{
				Renderer r = GetComponent<Renderer>();
				material = r.material;
				initialTint = material.color;
			}
		}
	}

	/// <summary>
	/// Duration is only the two fades, so the defaults give a one-second rise and fall with no
	/// hold. DisableGO picks whether the whole GameObject or only this behaviour is woken.
	/// </summary>
	public Instance AddInstance(Color tint, float inFade = 0.5f, float outFade = 0.5f, float delay = 0f)
	{
		Instance instance = new Instance
		{
			Tint = tint, 
			Duration = inFade + outFade, 
			InFade = inFade, 
			OutFade = outFade,
			StartTime = Time.time + delay
		};
		this.instances.Add(instance);

		if (DisableGO)
		{
			gameObject.SetActive(true);
		}
		else
		{
			enabled = true;
		}
		return instance;
	}

	public void DisableInstance(Instance instance)
	{
		// Makes the tint expire OutFade seconds from now: started at 10 s, called at 12 s with
		// OutFade 0.5, Duration becomes 2.5 and the tint ends at 12.5 s.
		instance.Duration = Time.time - instance.StartTime + instance.OutFade;
	}

	public void RemoveInstance(ref Instance instance)
	{
		instances.Remove(instance);
		instance = null;
	}

	public void LateUpdate()
	{
		Color c = initialTint;
		for (int i = 0; i < instances.Count; i++)
		{
			Instance instance = instances[i];
			float t = Time.time - instance.StartTime;
			if (t > instance.Duration)
			{
				// Stepping i back keeps the element that slides into this slot from being skipped.
				instances.RemoveAt(i--);
				continue;
			}

			float normCoef = Mathf2.Unlerp(0f, instance.InFade, t) * Mathf2.Unlerp(0f, instance.OutFade, instance.Duration - t);
			// Each live tint blends over the colour built so far, so later instances sit on top.
			// The tint's alpha scales the blend weight instead of being copied.
			c = Color.Lerp(c, instance.Tint.SetA(1f), normCoef * instance.Tint.a);
		}

		if (!ColourMask.Alpha)
		{
			c.a = initialTint.a;
		}

		if (!ColourMask.RGB)
		{
			c = initialTint.SetA(c.a);
		}

		c *= PostTint;

		if (graphic != null)
		{
			graphic.color = c;
			// A Graphic whose alpha reaches zero is switched off instead of being drawn fully
			// transparent.
			graphic.enabled = c.a > 0f;
		}
		else if (group != null)
		{
			group.alpha = c.a;
		}
		else if (material != null)
		{
			material.color = c;
		}

		if (instances.Count == 0)
		{
			if (DisableGO)
			{
				gameObject.SetActive(false);
			}
			else
			{
				enabled = false;
			}
		}
	}

	#endregion
}
