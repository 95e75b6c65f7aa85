/*
 * While its tower isn't being dragged and it is near the track sphere, feeds its position and a
 * forward lead point to a track instance. Leaving range drops the reference, so the next approach
 * starts a new trail. Tracks removes the old trail after four seconds without updates.
 */
using UnityEngine;

public class TrackEmit : MonoBehaviour
{
    public Tracks Track;
    public ETower Tower;

    public float Width = 0.1f;
    public float Lead = 0.1f;
    public int Count = 15;
    public Color Color = Color.white;
    
    Tracks.Instance	instance;

    public void Update()
    {
        var pos = Track.transform.InverseTransformPoint(transform.position);
        var showTracks = !Tower.IsDragging && Track.IsNear(transform.position);
        
        if (showTracks)
        {
            if (instance == null)
                instance = Track.AddItem(Width, Color, Count);
            
            Track.NotifyPoint(instance, pos, Track.transform.InverseTransformDirection(transform.forward) * Lead);
        }
        else if (instance != null)
            instance = null;
    }
}
