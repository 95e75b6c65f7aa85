/*
 * Each frame shows the flag while any codes are unlocked and pushes their count, capped at 5, into
 * the dynamic text.
 */
using TMPro;
using UnityEngine;

public class UIPromoBar : MonoBehaviour {

	public RectTransform RT_Flag;

	public DynamicTextSet DynamicText;

	public void Update() {
		int n = Mathf.Min(5, Singleton<Game>.Instance.Technology.State.UnlockedCodes);
		bool hasAny = n > 0;
		if ( this.RT_Flag != null && hasAny != RT_Flag.gameObject.activeSelf ) {
			RT_Flag.gameObject.SetActive(hasAny);
		}
		if ( hasAny ) {
			DynamicText.Require();
			DynamicText.SetDynamic("ULCodeCount", n);
			DynamicText.Push();
		}
	}

}
