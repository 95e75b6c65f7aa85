/*
 * Plain inspector-set data: three strings, a duration, an icon sprite and an Upgrade; no
 * behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class RouletteItem : MonoBehaviour
{
	//==========[ INSPECTOR VARIABLES ]==========
	public string	Title;
	public string	Effect;
	public string	Description;
	public float	BaseDuration;
	public Sprite	Icon;
	public Upgrade	Upgrade;
}
