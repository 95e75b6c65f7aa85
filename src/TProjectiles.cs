/*
 * TAttack is a base whose three hooks do nothing. TProjectile animates a set of projectile
 * transforms, one flight per shot cycle. Initialise records each projectile's original parent and
 * local pose as its launch point, moves it under this object and hides it. SetTime, called by the
 * tower each frame with the time until a hit, maps each projectile into the last shootDur seconds
 * of each interval. On entering that window it launches the projectile and flies it toward the
 * enemy's predicted position. On leaving, it hides it and plays the hit particles and sound.
 */
using System;
using UnityEngine;

public class TAttack : MonoBehaviour
{
    public virtual void Initialise()
    {
    }

    public virtual void Uninitialise()
    {
    }

    public virtual void SetTime(double timeTillHit, float shootDur, float shootInterval, Enemy enemy, Vector3 pivotPos)
    {
    }
}

public class TProjectile : TAttack
{
    public ProjectileData[] Projectiles;

    public Vector3 ShootSwing = (4f) * Vector3.up;
    public Transform PART_SwingOrigin;

    public ParticleSystem[] PART_HitParticles;

    public float ShootSpeed = 3f;

    public BulletBatch BulletTrails;

    public AudioSourceRandomizer Sound_Fire;
    public AudioSourceRandomizer Sound_Hit;
    public bool SoundOnlyFirstFire;

    public override void Initialise()
    {
        for (int i = 0; i < Projectiles.Length; i++)
        {
            var pd = Projectiles[i];

            // Align
            pd.Parent = pd.Projectile.parent;
            pd.LocalPosition = pd.Projectile.localPosition;
            pd.LocalRotation = pd.Projectile.localRotation;
            pd.Projectile.SetParent(transform, false);
            pd.Projectile.gameObject.SetActive(false);

            // ProjectileData is a struct, so the changed copy must be written back into the array.
            Projectiles[i] = pd;
        }
    }

    public override void Uninitialise()
    {
        for (int i = 0; i < Projectiles.Length; i++)
        {
            var pd = Projectiles[i];
            pd.Projectile.gameObject.SetActive(false);
        }
    }

    public override void SetTime(double timeTillHit, float shootDur, float shootInterval, Enemy enemy, Vector3 pivotPos)
    {
        for (int i = 0; i < Projectiles.Length; i++)
        {
            var pd = Projectiles[i];
            var proj = pd.Projectile;
            // Time left until this projectile lands, shifted by its own offset and wrapped into
            // [0, shootInterval).
            var dtime = Mathf.Repeat((float)(timeTillHit - pd.TimeOffset), shootInterval);

            // T rises from 0 to 1 as dtime falls from shootDur to 0: shootDur 0.5 and dtime 0.2
            // give 0.6. Outside the open window, the projectile counts as grounded.
            var T = Mathf.InverseLerp(shootDur, 0f, dtime);
            if (T <= 0 || T >= 1)
            {
                if (proj.gameObject.activeSelf)
                {
                    NotifyGroundHit(proj.position);

                    proj.gameObject.SetActive(false);
                    proj.localScale = Vector3.one;
                    proj.localPosition = Vector3.zero;
                    proj.localRotation = Quaternion.identity;

                    Sound_Hit.PlayOrNull();
                }
            }
            else
            {
                if (!proj.gameObject.activeSelf) {
                    proj.gameObject.SetActive(true);

                    // Launch point, direction and aim variance are fixed once per flight, when the
                    // projectile appears.
                    pd.FirePoint = pd.Parent.TransformPoint(pd.LocalPosition);
                    pd.FireDirection = pd.Parent.rotation * pd.LocalRotation * Vector3.forward;
                    pd.FireVariance = pd.VarianceCentre + Vector3.Scale(UnityEngine.Random.insideUnitSphere, pd.VarianceRandom);
                    Projectiles[i] = pd;

                    if (i == 0 || !SoundOnlyFirstFire)
                        Sound_Fire.PlayOrNull();
                }

                if (enemy != null)
                {
                    // Predicts the enemy's position at the landing moment, then adds this flight's
                    // variance.
                    var epos = enemy.GetPositionAt(Singleton<Game>.Instance.time + dtime) + pd.FireVariance;
                    proj.position = GetProjectilePositionAt(i, epos, T);
                    // Blends from the launch direction toward a look from the pivot to the target,
                    // tilted about its right axis by up to 35 degrees as T nears 1.
                    proj.rotation = Quaternion.Lerp(
                        Quaternion.LookRotation(pd.FireDirection),
                        Quaternion.LookRotation(epos - pivotPos) * Quaternion.AngleAxis(35f * T * T, Vector3.right),
                        T);
                }
                else
                {
                    // With no target, the projectile keeps flying forward at 30 units per second.
                    proj.position = proj.position + (proj.forward * Time.deltaTime * 30f);
                }

                proj.localScale = Vector3.one * Easing.PowerOut(1f, 0.5f, 2, T);
            }
        }
    }

    #region Internal

    public Vector3 GetProjectilePositionAt(int projId, Vector3 epos, float boltL)
    {
        var dat = Projectiles[projId];

        // Self-centered
        var pivDiff = Vector3.Dot(dat.FireDirection, epos - dat.FirePoint);
        // Lerps from a straight launch along FireDirection toward the target raised by ShootSwing,
        // weighted by boltL. At 0 it sits at FirePoint; at 1 it lands exactly on epos, and the
        // swing arcs it upward in between.
        return Vector3.Lerp(dat.FirePoint + (dat.FireDirection * (Mathf.Min(pivDiff, ShootSpeed) * boltL)), epos + (ShootSwing * (1-boltL)), boltL);
    }

    #endregion

    [Serializable]
    public struct ProjectileData
    {
        public Transform Projectile;
        public float TimeOffset;

        [NonSerialized]
        public Transform Parent;
        [NonSerialized]
        public Vector3 LocalPosition;
        [NonSerialized]
        public Quaternion LocalRotation;

        [NonSerialized]
        public Vector3 FirePoint;
        [NonSerialized]
        public Vector3 FireDirection;
        [NonSerialized]
        public Vector3 FireVariance;

        public Vector3 VarianceCentre;
        public Vector3 VarianceRandom;

        [NonSerialized]
        public BulletBatch.Instance Trail;
    }

    private void NotifyGroundHit(Vector3 position)
    {
        // The hit point is moved along a down-and-forward ray with ProjectTo, then every hit
        // particle system is placed there and played.
        position = new Ray(position, new Vector3(0, -1, 1)).ProjectTo(Vector3.up, 0f);
        for (int i = 0; i < PART_HitParticles.Length; i++) {
            var part = PART_HitParticles[i];
            part.transform.position = position;
            part.Play();
        }
    }
}
