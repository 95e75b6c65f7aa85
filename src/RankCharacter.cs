/*
 * Inspector data for a rank character: name, sprite, BonusCue and bonus Upgrade.
 */
using UnityEngine;

public class RankCharacter : MonoBehaviour
{
	public string Name;
	public Sprite Sprite;
	public string BonusCue;
	public Upgrade Bonus;
}
