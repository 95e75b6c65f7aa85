/*
 * One bonus card in a rank row. Initialise asks the rank which bonus this slot offers for the
 * row's level, then fills the sprite and text from that bonus's character. Select passes the card
 * to its row and then calls a static Java method through AndroidJavaClass. SetDim darkens the card
 * and hides it during row animations.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRankBonus : MonoBehaviour
{
    [System.NonSerialized]
    public UIRankLine Line;
    [System.NonSerialized]
    public int BonusId;
    [System.NonSerialized]
    public RankCharacter Character;

    public Image IMG_Sprite;
    public Text TXT_Name;
    public Text TXT_Details;

    /// <summary>
    /// Colours taken from the Inspector in Awake. SetDim scales from them each call, so repeated
    /// dimming does not compound.
    /// </summary>
    private Color col_Name, col_Details;

    public void Awake()
    {
        col_Name = TXT_Name.color;
        col_Details = TXT_Details.color;
    }

    public void Initialise(UIRankLine line, int id)
    {
        RankLevel rs = Game.Instance.Rank;
        Line = line;
        BonusId = rs.SelectBonus(Line.Level, id);
        Character = rs.GetCharacter(BonusId);
        IMG_Sprite.sprite = Character.Sprite;
        TXT_Name.text = Character.Name;
        TXT_Details.text = "5% " + Character.BonusCue;
    }

    public void Select()
    {
        Line.Select(this);
		using (AndroidJavaClass jc=new AndroidJavaClass("com.quararix.toutiaoads.Ads"))
			jc.CallStatic("ShowFullScreenVideo");
    }

    public void SetDim(float dim)
    {
        // Maps dim 0→0, 0.5→0.675, 1→0.9 and 2→1.08. The card turns invisible once the mapped
        // value reaches 1, which happens from an input of about 1.43.
        dim = 1.35f - 1.35f / (1 + dim * 2);
        Color light = Color.Lerp(Color.white, Color.black, dim);
        TXT_Name.color = col_Name * light;
        TXT_Details.color = col_Details * light;
        IMG_Sprite.color = Color.white * (1 - dim);
        bool enabled = dim < 1;
        TXT_Name.enabled = enabled;
        TXT_Details.enabled = enabled;
        IMG_Sprite.enabled = enabled;
    }
}
