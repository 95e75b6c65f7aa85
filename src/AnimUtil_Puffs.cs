/*
 * Footfall helpers: EmitPuff moves a particle system to the ground point under an offset and emits
 * one burst's worth, while StompShake shakes the main camera and starts every stage CageSwing
 * swinging, both weaker with distance.
 */
using System;
using UnityEngine;

public class AnimUtil_Puffs : MonoBehaviour
{
    [Serializable]
    public struct PuffInstance
    {
        public ParticleSystem Particles;
        public Transform Transform;
        public Vector3 LocalOffset;
    }

    public PuffInstance[] Puffs;
    public float StompIntensity = 0.01f;
    public float StompSwing = 0.04f;
    public float StompDuration = 0.3f;

    public void EmitPuff(int index)
    {
        PuffInstance puff = Puffs[index];
        Vector3 placePos = puff.Transform.TransformPoint(puff.LocalOffset);
        // Zeroing y drops the puff to ground height y = 0.
        placePos.y = 0;
        puff.Particles.transform.position = placePos;
        ParticleSystem.Burst burst = puff.Particles.emission.GetBurst(0);
        // Emits the first burst's count evaluated at time 0, rounded, rather than playing the
        // system.
        puff.Particles.Emit(Mathf.RoundToInt(burst.count.Evaluate(0f)));
    }

    public void StompShake()
    {
        Camera cam = Singleton<Scene>.Instance.CameraManager.MainCamera;
        if (!cam.isActiveAndEnabled) return;

        float camDist = cam.ViewportPointToRay(new Vector3(0.5f, 0.6f, 0f)).DistanceSqrTo(transform.position);
        // Falloff 1/(d/15+1) on the squared-distance value: at 15 the shake is halved, at 45 it is
        // a quarter.
        float mul = 1f / (camDist / 15f + 1);
        Vector3 offset = (cam.transform.position - transform.position);
        Singleton<Scene>.Instance.CameraManager.Shake(StompIntensity * mul, StompDuration, offset.normalized * StompSwing * mul);

        Game game = Singleton<Game>.Instance;
        Stage stage = (game == null ? null : game.World.Stage);
        if (stage != null)
        {
            CageSwing[] swingables = stage.Interactables.Swingables;
            for (int i = 0; i < swingables.Length; i++)
            {
                CageSwing swingable = swingables[i];
                float swingableDist = (swingable.transform.position - transform.position).sqrMagnitude;
                // Same falloff with scale 7: a swingable at squared distance 7 swings at strength
                // 0.5.
                swingable.BeginSwing(1f / (swingableDist / 7f + 1));
            }
        }
    }
}
