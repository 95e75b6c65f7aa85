/*
 * Animates a tavern generator's appearance after activation and switches which level model is
 * shown. NotifyActivation stamps the activation time and raises a request flag, and LateUpdate
 * then plays one of two intro animations driven by the seconds elapsed since that stamp, clearing
 * the flag when done. With props, the object bubbles in over the first second and each prop drops
 * into its stored local position in turn. Without props, the object spins, tilts and slides into
 * its initial pose. Awake must run first so the rest poses are captured.
 */
using UnityEngine;
using UI = UnityEngine.UI;
using Debug = Debug2;

public class ETavGenerator : Entity
{
	public UI.Slider SLD_Progress;
	
	public Transform[] LevelTransforms;

	public Transform[] Props;
	private Vector3[] propPositions;

	private bool reqPropAnim;

	private Vector3 initialPosition;
	private Quaternion initialRotation;

	/// <summary>
	/// Starts far in the past, so TimeSinceActivation is large before any activation.
	/// </summary>
	private float activationTime = -100f;

	public void NotifyActivation()
	{
		activationTime = Time.time;
		reqPropAnim = true;
	}

	public float TimeSinceActivation
	{
		get { return Time.time - activationTime; }
	}

	public STavern TavernStage
	{
		get { return (STavern)Container; }
	}

	public WTavern TavernWorld
	{
		get { return TavernStage.TavernWorld; }
	}

	public void Awake()
	{
		if (Props.Length > 0)
		{
			propPositions = new Vector3[Props.Length];
			for (int i = 0; i < Props.Length; i++) propPositions[i] = Props[i].localPosition;
		}

		initialPosition = transform.localPosition;
		initialRotation = transform.localRotation;
	}

	public void LateUpdate()
	{
		float elapsed = TimeSinceActivation;

		if (reqPropAnim)
		{
			if (Props.Length > 0)
			{
				float l = Mathf.InverseLerp(0f, 1f, elapsed);
				
				transform.localScale = Vector3.one * Easing.BubbleEase(Easing.PowerOut(0f, 0.9f, 2f, Mathf.InverseLerp(0f, 0.2f, l)), 1f, 1f, 5f, l);

				var propDir = transform.InverseTransformDirection(Vector3.up);



				for (int i = 0; i < Props.Length; i++)
				{
					var prop = Props[i];
					// Props are staggered: prop i starts one second plus 0.1 s per index after
					// activation, so prop 2 starts at 1.2 s.
					float propElapsed = elapsed - 1f - i * 0.1f;

					prop.transform.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf.InverseLerp(0f, 0.5f, propElapsed));
					prop.transform.localPosition = propPositions[i] + propDir * Easing.PowerIn(5f, 0f, 3f, Mathf.InverseLerp(0.3f, 0.7f, propElapsed));
				}


				if (elapsed >= 3f) reqPropAnim = false;
			}
			else
			{
				float l0 = Mathf.InverseLerp(0f, 1f, elapsed);
				float l1 = Mathf.InverseLerp(1.1f, 1.8f, elapsed);

				transform.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 5f, l0);
				transform.localPosition = initialPosition + Vector3.forward * Easing.PowerIn(2f, 0f, 5f, l1);

				transform.localRotation = Quaternion.AngleAxis(Easing.PowerInOut(720f, 0f, 3f, Mathf.InverseLerp(0f, 1.2f, elapsed)), Vector3.forward) * Quaternion.AngleAxis(Easing.PowerInOut(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.5f, elapsed)) * Easing.PowerInOut(30f, 0f, 2f, Mathf.InverseLerp(0.8f, 1.5f, elapsed)), Vector3.up) * initialRotation;
				
				if (elapsed >= 2f) reqPropAnim = false;
			}
		}
	}

	/// <summary>
	/// Only the transform at index level is enabled; a level outside the array hides them all.
	/// </summary>
	public void SetLevelVisuals(int level)
	{
		for (int i = 0; i < LevelTransforms.Length; i++)
		{
			var transform = LevelTransforms[i];

			if (transform == null) continue;

			transform.gameObject.SetActive(i == level);
		}
	}
}
