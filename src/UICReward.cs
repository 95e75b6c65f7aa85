/*
 * A reward label under the alchemy progress bar. UITAlchemy sets its visibility fraction and
 * state, and Update colours the text from the state and the time spent in it.
 */
using UnityEngine;
using TMPro;

public class UICReward : MonoBehaviour
{
    public float PercentageModifier;
    public TMP_Text Text;
    public TMP_Text TXT_Tag;

    public enum States
    {
        None = -1,
        Normal,
        Disabled,
        Hovering,
        Settled,
    }
    [System.NonSerialized]
    public float Visibility = 1;
    [System.NonSerialized]
    public States State = States.None;
    float stateTime;
    Color color;
    public float TimeSinceState => Time.time - stateTime;

    public void Awake()
    {
        // The colour set on the text is kept as the base that every state blends from.
        this.color = Text.color;
    }

    public void SetVisible(float visible)
    {
        this.Visibility = visible;
        // At zero visibility the object is deactivated, so Update stops running for it.
        gameObject.SetActive(visible > 0);
    }

    public void SetState(States state)
    {
        // UITAlchemy calls this every frame, so this return keeps stateTime from being reset and
        // the timed effects can run.
        if (State == state) return;
        State = state;
        stateTime = Time.time;
        Text.fontStyle = state != States.Settled ? FontStyles.Normal : FontStyles.Bold;
        TXT_Tag.fontStyle = Text.fontStyle;
    }

    public void Update()
    {
        // Hovering raises alpha to opaque over 0.3 s. Settled pulses toward white with a period of
        // about 0.67 s and reaches at most 70% white.
        Text.color =
            State == States.Normal ? color :
            State == States.Disabled ? new Color(0.3f, 0.3f, 0.3f, 1) :
            State == States.Hovering ? Color.Lerp(color, color.SetA(1), Mathf.InverseLerp(0f, 0.3f, TimeSinceState)) :
            State == States.Settled ? Color.Lerp(color, Color.white, (0.5f - 0.5f * Mathf.Cos(TimeSinceState * 3.14f * 3)) * 0.7f) :
            color;
        TXT_Tag.color = Text.color;
    }
}
