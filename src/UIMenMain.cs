/*
 * Adds nothing to UIPage; all of its behaviour comes from the base class.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMenMain : UIPage
{

}
