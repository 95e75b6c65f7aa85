/*
 * A stat panel whose background sprite and title tint mark the laboratory item currently targeted.
 * UITAlchemy initialises it and sets its selection and text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICStat : MonoBehaviour
{
    [System.NonSerialized]
    public UITAlchemy Alchemy;
    public Text TXT_Title;
    public TMPro.TMP_Text Text;
    public Image IMG_Background;
    public Sprite SPR_BGNormal;
    public Sprite SPR_BGSelected;

    Color txtColor;

    public void Initialise(UITAlchemy alchemy)
    {
        this.Alchemy = alchemy;

        // The starting title colour is the base that SetSelected returns to and lightens halfway
        // toward white.
        txtColor = TXT_Title.color;
    }

    public void SetSelected(bool selected)
    {
        IMG_Background.sprite = selected ? SPR_BGSelected : SPR_BGNormal;
        TXT_Title.color = selected ? Color.Lerp(txtColor, Color.white, 0.5f) : txtColor;
    }
}
