/*
 * Plays a 2.5 s show-off of a tower: it flies from near a UI pivot, spinning and tilted, down to
 * its resting spot, with a brief glow. InitialiseAndShow records the rest pose and takes the tower
 * out of play. ReleaseTower puts the tower back at that pose, rebinds its slot and resumes
 * attacking. ReleaseTower also runs on disable and before each new show, so the tower is not left
 * mid-flight.
 */
using UnityEngine;
using UnityEngine.UI;

public class Sequence_TowerSpawn : UIPage
{
    [System.NonSerialized]
    public ETower Tower;
    private Vector3 towerPos;
    private Quaternion towerRot;

    public Transform Pivot;
    public Image Glow;

    public void InitialiseAndShow(ETower tower)
    {
        NavigateToSelf();

        // Releases a tower from an earlier show before taking the new one.
        ReleaseTower();

        if (tower == null)
        {
            return;
        }

        Tower = tower;
        Tower.NotifyDragging(true);
        Tower.SetAttacking(false);

        // A slotted tower rests at the slot pivot with no rotation; otherwise its current pose is
        // kept and, on a globe stage, pulled into the allowed area and onto the surface.
        var slot = Tower.Stage.TryGetSlotForEntity(Tower);
        if (slot != null)
        {
            towerPos = slot.Pivot.position;
            towerRot = Quaternion.identity;
        }
        else
        {
            towerPos = Tower.transform.position;
            towerRot = Tower.transform.localRotation;

            var stage = Tower.Stage as SGlobe;
            if (stage != null)
            {
                towerPos = stage.RestrictToArea(towerPos);
                towerPos = stage.GetPositionAtSurface(towerPos, 0);
            }
        }
    }
    public void OnDisable()
    {
        ReleaseTower();
    }
    public void ReleaseTower()
    {
        if (Tower != null)
        {
            Tower.NotifyDragging(false);
            Tower.SetAttacking(true);
            Tower.transform.position = towerPos;
            Tower.transform.localRotation = towerRot;

            var slot = Tower.Stage.TryGetSlotForEntity(Tower);
            if (slot != null)
            {
                slot.Bind(Tower, false);
            }

            Tower = null;
        }
    }
    public void Update()
    {
        if (IsActive)
        {
            if (Tower == null || TimeSinceActivation > 2.5f)
            {
                SendBack();
            }
        }
    }

    public void LateUpdate()
    {
        if (Tower == null)
        {
            return;
        }

        Camera camera = Tower.Stage.Camera;
        var cameraMgr = Scene.Instance.CameraManager;

        Vector3 pivotStart = cameraMgr.UIToMain(Pivot.position, 6.0f) +
            Tower.Type.ShowOffOffset +
            Vector3.down * 0.6f;

        // The descent runs from 1.0 s to 2.5 s and ends half a unit above the rest point;
        // ReleaseTower then sets the tower exactly on it.
        Tower.transform.position = Vector3.Lerp(
            pivotStart, towerPos + Vector3.up * 0.5f,
            Easing.PowerInOut(0.0f, 1.0f, 4.0f,
            Mathf.InverseLerp(1.0f, 2.5f, TimeSinceActivation)));

        // One full turn unwinds from 0.3 s to 2.0 s, and a 40 degree tilt about the camera's right
        // axis unwinds from 1.5 s to 2.5 s.
        float spin = Easing.PowerInOut(1.0f, 0.0f, 3.0f,
            Mathf.InverseLerp(0.3f, 2.0f, TimeSinceActivation));
        float tilt = Easing.PowerInOut(1.0f, 0.0f, 3.0f,
            Mathf.InverseLerp(1.5f, 2.5f, TimeSinceActivation));
        Tower.transform.localRotation = Quaternion.AngleAxis(40.0f * tilt, camera.transform.right) *
 Quaternion.AngleAxis(360.0f * spin, Vector3.up);

        // The glow rises over the first 0.2 s and is gone by 0.4 s: both 0.1 s and 0.3 s give 0.5.
        Glow.color = Glow.color.SetA(
            Mathf.InverseLerp(0.000f, 200.0f / 1000.0f, TimeSinceActivation) *
            Mathf.InverseLerp(400.0f / 1000.0f, 200.0f / 1000.0f, TimeSinceActivation));
        Glow.transform.localScale = Vector3.one * Easing.PowerIn(0.2f, 1.0f, 2.0f,
            Mathf.InverseLerp(0.000f, 400.0f / 1000.0f, TimeSinceActivation));
    }
}
