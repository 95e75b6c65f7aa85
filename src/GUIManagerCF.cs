/*
 * Scales the canvas reference resolution with screen density and routes the back action to a menu
 * page. Awake caches the scaler's authored resolution, and each Update with a known DPI rebuilds
 * the target from that cached value. The objects in either enable list are toggled only on frames
 * where the target differs from the scaler's current value.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GUIManagerCF:GUIManager {
	public UIPage				MenuUI;

	[Serializable]
	public struct				EnableIfScaledData {
		public GameObject[]		Objects;
		public float			ReferenceWidth;
		}

	public CanvasScaler			Scaler;
	public GameObject[]			GO_EnableIfScaled;
	public EnableIfScaledData[]	EnableIfScaled;
	private Vector2				scalerRes;
	private float				lastMinimiseBackTime		= -1;

	public bool					EnableDPIScaling			= true;

	public void Awake() {
		base.Awake();
		if (Scaler!=null) {
			scalerRes				= Scaler.referenceResolution;
			}
		}
	public void Update() {
		base.Update();

		float dpi						= Screen.dpi;
		if (Scaler!=null && dpi>0) {
			Vector2					res						= scalerRes;

			if (EnableDPIScaling) {
				// 320 DPI is the baseline. At 160 DPI on a 1920x1080 screen the ratio is 2, giving
				// 3840x2160, and halfway from 1280x720 is 2560x1440. Results within 20 pixels of
				// the authored size snap back to it.
				float					dpiRatio				= 320f / dpi;
				Vector2					scaledRes				= new Vector2(Mathf.Max(res.x, Screen.width * dpiRatio), Mathf.Max(res.y, Screen.height * dpiRatio));
				res								= Vector2.Lerp(res, scaledRes, 0.5f);
				if (Mathf.Abs(res.x - scalerRes.x) < 20) {	res.x = scalerRes.x;	}
				if (Mathf.Abs(res.y - scalerRes.y) < 20) {	res.y = scalerRes.y;	}
				}

			if (Scaler.referenceResolution != res) {
				for (int i=0;i<GO_EnableIfScaled.Length;i++) {
					GameObject		go						= GO_EnableIfScaled[i];
					go.SetActive(res.x > scalerRes.x + 0.5f);
					}
				for (int i=0;i<EnableIfScaled.Length;i++) {
					EnableIfScaledData	data				= EnableIfScaled[i];
					for (int j=0;j<data.Objects.Length;j++) {
						GameObject	go						= data.Objects[j];
						go.SetActive(res.x>data.ReferenceWidth+0.5f);
						}
					}
				Scaler.referenceResolution					= res;
				}
			}
		}
	public override bool SendBack() {
		if (base.SendBack()) {
			return true;
			}
		// A second unhandled back within 0.4 seconds minimises the app and closes the menu instead
		// of toggling it.
		if (Time.time-lastMinimiseBackTime<0.4f) {
			Scene.TryMinimise();
			if (MenuUI!=null) {
				MenuUI.SendBack();
				}
			return true;
			}
		lastMinimiseBackTime	= Time.time;
		if (MenuUI!=null) {
			MenuUI.ToggleSelf();
			return true;
			}
		return false;
		}
	}
