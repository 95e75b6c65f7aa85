/*
 * Copies Text into the attached Text component once, in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITMultiLanguage : MonoBehaviour {
	public MultiLang Text;

	public new void Awake() {
		GetComponent<Text>().text = Text;
	}
}
