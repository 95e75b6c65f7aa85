/*
 * Base enemy that moves along negative z at a fixed speed. Props are hidden as health drops past
 * their thresholds. Towers report hits through NotifyHit. GetHitDelta turns the hits from the last
 * two seconds into a knockback offset, and GetPositionAt extrapolates position to a given time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public struct HitInstance
    {
        public ETower	Source;
        public double	Time;
        public Vector3	Direction;
    }

    [NonSerialized] public ScheduleManager	Scheduler;

    public float			HP;
    public float			Speed = 0.8f;
    public ResourceSet		Income;
    public Animator			Animator;
    public bool				EnableFlip;
    public HPProp[]			Props;
    public DeathBones		Bones;

    public List<HitInstance>	HitInstances = new List<HitInstance>();

    public void Initialise(ScheduleManager scheduler)
    {
        Scheduler = scheduler;
    }

    public Vector3 GetPositionAt(double etime)
    {
        var ret = transform.position;
        // Linear extrapolation: at Speed 0.8, a time 2 seconds after the game time puts z 1.6
        // lower.
        ret.z -= Speed * (float)(etime - Singleton<Game>.Instance.time);
        return ret;
    }

    [Serializable]
    public struct HPProp
    {
        public Transform	Transform;
        public float		HP;
    }

    public void NotifyHPUpdate(float hpN, Vector3 hitDir)
    {
        for (var i=0;i<Props.Length;i++)
        {
            var prop = Props[i];
            // A prop stays visible while normalised HP exceeds its threshold. When one is hidden
            // and the scheduler is a visible damage-based one, a bone copy is made with the hit
            // direction.
            var state = hpN > prop.HP;
            if (state != prop.Transform.gameObject.activeSelf)
            {
                if (!state)
                {
                    var schedDmg = Scheduler as SchedDamageBased;
                    if (schedDmg != null && schedDmg.IsVisible)
                        schedDmg.BoneRenderer.CloneBone(prop.Transform, hitDir);
                }
                prop.Transform.gameObject.SetActive(state);
            }
        }
    }

    public double GetLastHitTime()
    {
        if (HitInstances.Count <= 0)
            return -1;
        return HitInstances[HitInstances.Count - 1].Time;
    }

    public Vector3 GetHitDelta(double time)
    {
        var result = Vector3.zero;
        for (var i=0;i<HitInstances.Count;i++)
        {
            var hi = HitInstances[i];
            // Each hit pushes along its direction by 0.5x/(x²+1), where x is five times the
            // seconds since the hit. The push rises from 0 to a peak of 0.25 at 0.2 s, then
            // decays.
            var dt = Math.Max(0, time - hi.Time) * 5;
            result += hi.Direction * (float)(0.5 * dt / (dt * dt + 1));
        }
        return result;
    }

    public void NotifyHit(ETower tower, double time)
    {
        // Drops the leading hits that are two or more seconds older than this one. With calls in
        // time order, only the last two seconds are kept.
        var id = 0;
        for (; id<HitInstances.Count; id++)
        {
            var hi = HitInstances[id];
            if (time < hi.Time + 2)
                break;
        }
        if (id > 0)
            HitInstances.RemoveRange(0, id);

        // Direction points from tower to enemy, flattened onto the xz plane and normalised.
        HitInstances.Add(new HitInstance()
        {
            Time = time,
            Source = tower,
            Direction = Vector3.Scale(transform.position - tower.transform.position, new Vector3(1, 0, 1)).normalized
        });
    }
}
