/*
 * Plays an optional randomised sound when the pointer presses this UI element and another when it
 * is released. Either sound may be left unset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AudioPointerDown : UIBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public AudioSourceRandomizer DownAudio;
    public AudioSourceRandomizer UpAudio;

    public void OnPointerDown(PointerEventData eventData)
    {
        if(DownAudio != null) {
            DownAudio.Play();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if(UpAudio != null) {
            UpAudio.Play();
        }
    }
}
