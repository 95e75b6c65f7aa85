/*
 * Animates two old towers merging into a new one. Initialise records the towers and starts the
 * clock; LateUpdate then steps through stages -1 to 2, from building fragment tracks, through
 * sliding and fusing, to a bounce of the new tower's scale. It also moves pooled fragment copies
 * along tracks that pair old fragment locations with new ones. Update ends the animation 0.5 s
 * after the hold time by destroying the old towers and this object. Fragment instances are pooled,
 * and nested merges share the pool of their ParentMerge.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Anim_Merge : MonoBehaviour
{
    /// <summary>
    /// Plays Particles at the target tower's pivot in the frame where TimeSinceMerge first reaches
    /// Time.
    /// </summary>
    [Serializable]
    public struct ParticlesAtTimeData
    {
        public float Time;
        public ParticleSystem Particles;
    }

    /// <summary>
    /// OldFragment indexes OTower1's fragment locations followed by OTower2's, and NewFragment
    /// indexes the new tower's; -1 means no fragment on that side. Fragment is the instance shown
    /// for the track.
    /// </summary>
    public struct Track
    {
        public int NewFragment;
        public int OldFragment;
        public bool Switched;
        public TowerFragment Fragment;
    }

    /// <summary>
    /// When set, fragment instances are taken from and returned to the parent's pool instead of
    /// this one's.
    /// </summary>
    [NonSerialized] public Anim_Merge ParentMerge;

    public List<TowerFragment> Fragments;
    public SpriteRenderer GlowRenderer;
    public Gradient GlowOverTime;
    public ParticlesAtTimeData[] Particles;
    public AudioSourceRandomizer Sound_Begin;
    public AudioSourceRandomizer Sound_Complete;

    [NonSerialized] public ETower NewTower, OTower1, OTower2;

    /// <summary>
    /// Stays -1 until Initialise; while negative, Update deactivates the object.
    /// </summary>
    [NonSerialized] private float mergeTime = -1;
    [NonSerialized] private bool isDifStage;
    [NonSerialized] private Track[] tracks;

    /// <summary>
    /// -1 before tracks exist, 0 while easing, 1 while fusing, 2 while the scale bounces; each
    /// stage method advances it once.
    /// </summary>
    private int stage = -1;
    private List<TowerFragment> fragmentPool = new List<TowerFragment>();

    public float TimeSinceMerge { get { return Time.time - mergeTime; } }

    /// <summary>
    /// The listed fragments are templates for copies and name lookups, so they stay hidden
    /// themselves.
    /// </summary>
    public void Awake()
    {
        for (int i = 0; i < Fragments.Count; i++)
        {
            Fragments[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// OTower1 and OTower2 must be non-null; NewTower may be null. A null new tower or one in a
    /// different Container than OTower1 selects the longer different-stage animation.
    /// </summary>
    public void Initialise(ETower newTower, ETower oTower1, ETower oTower2)
    {
        NewTower = newTower;
        OTower1 = oTower1;
        OTower2 = oTower2;
        OTower1.Deregister();
        OTower2.Deregister();
        mergeTime = Time.time;
        isDifStage = (NewTower == null || NewTower.Container != OTower1.Container);
        // Requests the tower-merge time quality from the scene when the merge starts.
        Singleton<Scene>.Instance.TimeQuality.Require(Scene.TQ_TowerMerge, 0f);
        Sound_Begin.PlayOrNull();
    }

    private void SetVisibility(ETower tower, bool enableBase, bool enablePivot)
    {
        if (tower.Base != null)
        {
            tower.Base.gameObject.SetActive(enableBase);
        }
        if (tower.Pivot != null)
        {
            tower.SetVisible(enablePivot);
        }
    }

    private int GetOldFragmentCount()
    {
        return OTower1.GetFragmentLocationsCount() + OTower2.GetFragmentLocationsCount();
    }

    /// <summary>
    /// Treats both old towers as one list, e.g. with counts 3 and 4, id 5 maps to OTower2's
    /// location 2.
    /// </summary>
    private TowerFragmentData.FragmentLocation GetOldFragmentById(int id)
    {
        int totalItems1 = OTower1.GetFragmentLocationsCount();
        if (id >= totalItems1)
        {
            return OTower2.GetFragmentLocation(id - totalItems1);
        }
        else
        {
            return OTower1.GetFragmentLocation(id);
        }
    }

    /// <summary>
    /// Zero without a new tower, so every track then runs off.
    /// </summary>
    private int GetNewFragmentCount()
    {
        if (NewTower == null) return 0;
        return NewTower.GetFragmentLocationsCount();
    }

    private TowerFragmentData.FragmentLocation GetNewFragmentById(int id)
    {
        return NewTower.GetFragmentLocation(id);
    }

    /// <summary>
    /// Hands live fragments back to the pool, restores the new tower's pivot visibility and scale
    /// if it is still enabled, and destroys the old towers.
    /// </summary>
    public void OnDestroy()
    {
        if (tracks != null)
        {
            for (int i = 0; i < tracks.Length; i++)
            {
                if (tracks[i].Fragment != null) ReturnFragment(tracks[i].Fragment);
            }
        }
        if (NewTower != null && NewTower.Pivot != null && NewTower.enabled)
        {
            NewTower.SetVisible(true);
            NewTower.Pivot.localScale = NewTower.Pivot_LScale;
        }
        if (OTower1 != null) OTower1.Destroy();
        if (OTower2 != null) OTower2.Destroy();
    }

    private void EndAnimation()
    {
        if (OTower1 != null) OTower1.Destroy();
        if (OTower2 != null) OTower2.Destroy();
        Destroy(gameObject);
    }

    public void Update()
    {
        if (mergeTime < 0)
        {
            gameObject.SetActive(false);
            return;
        }
        // Hold is 1.1 s for a different-stage merge, 0.5 s with tracks, else 0.3 s; e.g. a
        // same-container merge with fragments ends once TimeSinceMerge passes 1.0 s.
        float hold = (isDifStage ? 1.1f : (HasTracks() ? 0.5f : 0.3f));
        if (TimeSinceMerge > hold + 0.5f)
        {
            EndAnimation();
            return;
        }
    }
    public void LateUpdate()
    {
        float hold = (isDifStage ? 1.1f : (HasTracks() ? 0.5f : 0.3f));
        // These are separate ifs, so a stage that advances lets the next stage run in the same
        // frame.
        if (stage == -1)
        {
            if (TimeSinceMerge > 0)
            {
                PrepareTracks();
            }
        }
        if (stage == 0)
        {
            EasePositions();
        }
        if (stage == 1)
        {
            FuseBegin(hold);
        }
        if (stage == 2)
        {
            FuseEndScale(hold);
        }

        ETower target = NewTower;
        // Effects follow OTower1 for the first half of the hold and the new tower afterwards,
        // falling back to whichever exists.
        if (TimeSinceMerge < hold / 2 || target == null) target = OTower1;
        if (target == null) target = OTower1;
        if (target == null) target = NewTower;
        // Fragments are shown only while the target's Stage is active and enabled.
        bool isVisible = (target != null && target.Stage.isActiveAndEnabled);

        if (tracks != null)
        {
            // Old ids are resolved the same way as in GetOldFragmentById.
            int totalItems1 = OTower1.GetFragmentLocationsCount();
            int totalItems2 = OTower2.GetFragmentLocationsCount();
            int totalItems = totalItems1 + totalItems2;
            float lerp = TimeSinceMerge;
            for (int i = 0; i < tracks.Length; i++)
            {
                int subGroup = (i / tracks.Length);
                Track track = tracks[i];
                // lerpSub maps elapsed time to 0..1 over the hold, shortened by 0.1 s per
                // subGroup.
                float lerpSub = Mathf.InverseLerp(0f, hold - 0.1f * subGroup, lerp);

                TowerFragment goFragment = track.Fragment;
                TowerFragmentData.FragmentLocation itFragment;

                if (track.OldFragment >= 0)
                {
                    int itId = track.OldFragment;
                    if (itId < totalItems1) itFragment = OTower1.GetFragmentLocation(itId);
                    else itFragment = OTower2.GetFragmentLocation(itId - totalItems1);
                }
                else
                {
                    itFragment = NewTower.GetFragmentLocation(track.NewFragment);
                }

                // A fragment with a null name has no instance and is never shown; all fragments
                // hide once the hold has passed.
                bool fragActive = TimeSinceMerge < hold && isVisible && itFragment.Name != null;
                if (goFragment != null) goFragment.gameObject.SetActive(fragActive);
                if (!fragActive) continue;
                Vector3 position = itFragment.Position;
                Quaternion rotation = itFragment.Rotation;
                Vector3 scale = itFragment.Scale;

                // A fixed per-index offset used for arcs: x alternates ±2, y is 0.5 to 1.1, z
                // spans -1.25 to 0.75; e.g. i = 3 gives (2, 0.5, 0.25).
                Vector3 orbit = new Vector3(((i % 2) * 2 - 1) * 2, i % 3 * 0.3f + 0.5f, (i % 5 - 2.5f) * 0.5f);
                if (isDifStage)
                {
                    // The halves split at 0.5 s of elapsed time. With hold 1.1, the first half
                    // runs lerpSub from 0 toward 1 over 0.55 s. The second half runs it from 1 at
                    // 0.55 s back to 0 at 1.1 s, so new fragments descend and grow back.
                    bool isFirstHalf = (lerp < 0.5f);
                    lerpSub = (isFirstHalf ? Mathf.InverseLerp(0f, hold * (0.5f - 0.3f * subGroup), lerp) : Mathf.InverseLerp(hold, hold * (0.5f + 0.3f * subGroup), lerp));
                    TowerFragmentData.FragmentLocation itFragmentAlt = (track.NewFragment < 0 ? itFragment : NewTower.GetFragmentLocation(track.NewFragment));
                    TowerFragmentData.FragmentLocation itFragmentCur = (isFirstHalf ? itFragment : itFragmentAlt);
                    // Old fragments are drawn in the first half and new ones in the second; a
                    // track lacking that side collapses to zero scale.
                    bool displayFragment = (isFirstHalf ? track.OldFragment >= 0 : track.NewFragment >= 0);

                    float lerp2 = lerpSub * lerpSub;
                    if (displayFragment)
                    {
                        position = itFragmentCur.Position;
                        // Rises up to 3 units plus half the orbit, spins up to 270°, and shrinks
                        // by 1 - lerpSub².
                        position += lerpSub * orbit * 0.5f + lerp2 * Vector3.up * 3;
                        rotation = Quaternion.AngleAxis(270 * lerp2, Vector3.up) * Quaternion.Lerp(rotation, itFragmentAlt.Rotation, lerp2);
                        scale *= (1 - lerp2);
                    }
                    else
                    {
                        scale = Vector3.zero;
                    }
                }
                else if (track.OldFragment == -1)
                {
                    // New fragment fanfare.
                    float lerpInv = 1 - lerpSub;
                    // Starts at the full orbit offset and settles onto its slot while unwinding
                    // one turn.
                    position += lerpInv * orbit;
                    rotation = rotation * Quaternion.AngleAxis(360 * lerpInv * lerpInv, Vector3.up);
                    // Scale stays zero until lerpSub 0.3, then eases up to full at 1.
                    scale *= Easing.PowerOut(0f, 1f, 2f, Mathf.InverseLerp(0.3f, 1f, lerpSub));
                }
                else if (track.NewFragment == -1)
                {
                    // Run off.
                    position += lerpSub * orbit;
                    rotation = rotation * Quaternion.AngleAxis(360 * lerpSub * lerpSub, Vector3.up);
                    // Shrinks from full to zero over lerpSub 0 to 0.7 while flying out along the
                    // orbit.
                    scale *= Easing.PowerIn(1f, 0f, 2f, Mathf.InverseLerp(0f, 0.7f, lerpSub));
                }
                else
                {
                    TowerFragmentData.FragmentLocation itFragmentNew = NewTower.GetFragmentLocation(track.NewFragment);
                    bool isSecondHalf = lerpSub > 0.5f;
                    // Paired fragments ease from old to new location; the arc term lerpSub(1 -
                    // lerpSub) peaks at a quarter orbit at the midpoint.
                    float lerpCurve = Easing.PowerInOut(0f, 1f, 2f, lerpSub);
                    position = Vector3.Lerp(position, itFragmentNew.Position, lerpCurve);
                    position += lerpSub * (1 - lerpSub) * orbit;
                    rotation = Quaternion.AngleAxis(180 * ((isSecondHalf) ? lerpCurve - 1 : lerpCurve), Vector3.up) * Quaternion.Lerp(rotation, itFragmentNew.Rotation, lerpCurve);
                    // Scale bulges by up to 1.5 times at lerpCurve 0.5: 1 + 0.5·0.25/0.25.
                    scale = Vector3.Lerp(scale, itFragmentNew.Scale, lerpCurve) * (1 + 0.5f * lerpCurve * (1 - lerpCurve) / 0.25f);

                    TowerFragmentData.FragmentLocation itFragmentAlt = GetNewFragmentById(track.NewFragment);
                    TowerFragment goFragmentAlt = GetFragmentVisuals(itFragmentAlt.Name);
                    if (goFragmentAlt != null)
                    {
                        // Corrects for the template sizes. Before the midpoint the copy still
                        // shows the old visuals, so it is divided by their size; after, it shows
                        // the new visuals and is divided by theirs. E.g. sizes 1 and 2 at
                        // lerpCurve 0.25 before the midpoint give 1.25 times.
                        scale = Vector3.Scale(scale, VectorExt.Divide(Vector3.Lerp(goFragment.Size, goFragmentAlt.Size, lerpCurve), (isSecondHalf ? goFragmentAlt.Size : goFragment.Size)));
                        // Past the midpoint the instance takes on the new fragment's visuals.
                        if (isSecondHalf) goFragment.CloneVisuals(goFragmentAlt);
                    }
                }

                goFragment.transform.position = position;
                goFragment.transform.rotation = rotation;
                goFragment.transform.localScale = scale;
            }
        }

        // Uses the target's pivot, or its own transform when it has no pivot.
        Transform targetPivot = (target != null && target.Pivot != null) ? target.Pivot : (target != null ? target.transform : null);
        if (targetPivot != null)
        {
            if (GlowRenderer != null)
            {
                // The gradient is keyed to seconds since the merge; the glow is hidden whenever
                // its alpha is zero.
                GlowRenderer.color = GlowOverTime.Evaluate(TimeSinceMerge);
                if (GlowRenderer.color.a > 0.0f)
                {
                    GlowRenderer.gameObject.SetActive(true);
                    GlowRenderer.transform.position = targetPivot.position;
                }
                else
                {
                    GlowRenderer.gameObject.SetActive(false);
                }
            }

            // Each entry fires once, in the frame whose window of about one frame's time ends at
            // or after its Time.
            float lastTime = TimeSinceMerge - Time.deltaTime - 0.001f;
            float time = TimeSinceMerge;
            for (int i = 0; i < Particles.Length; i++)
            {
                ParticlesAtTimeData itParticles = Particles[i];
                if (lastTime < itParticles.Time && itParticles.Time <= time)
                {
                    ParticleSystem itParticlesInstance = itParticles.Particles;
                    itParticlesInstance.transform.position = targetPivot.position;
                    itParticlesInstance.Play();
                }
            }
        }

        // Old shadows fade from fully opaque at 0.1 s to clear at 0.4 s; the new one fades in over
        // the last 0.3 s of the hold.
        SetShadowOpacity(OTower1, Mathf.InverseLerp(0.4f, 0.1f, TimeSinceMerge));
        SetShadowOpacity(OTower2, Mathf.InverseLerp(0.4f, 0.1f, TimeSinceMerge));
        SetShadowOpacity(NewTower, Mathf.InverseLerp(hold - 0.3f, hold, TimeSinceMerge));
    }

    /// <summary>
    /// Hides the new tower and shows the old bases; old pivots stay visible only when there are no
    /// fragment tracks to stand in for them.
    /// </summary>
    private void PrepareTracks()
    {
        tracks = GenerateTracks();
        if (NewTower != null && NewTower.enabled)
        {
            SetVisibility(NewTower, false, false);
        }
        SetVisibility(OTower1, true, !HasTracks());
        SetVisibility(OTower2, true, !HasTracks());
        stage++;
    }

    private void EasePositions()
    {
        // Only same-container merges slide the old towers onto the new one; here NewTower is never
        // null.
        if (!isDifStage)
        {
            EaseToward(OTower1, NewTower, 0f, 0.3f);
            EaseToward(OTower2, NewTower, 0f, 0.3f);
        }
        // After 0.3 s the new base replaces the old towers, and fragments still stand in for
        // pivots.
        if (TimeSinceMerge > 0.3f)
        {
            if (NewTower != null && NewTower.enabled)
            {
                SetVisibility(NewTower, true, !HasTracks());
            }
            SetVisibility(OTower1, false, false);
            SetVisibility(OTower2, false, false);
            stage++;
        }
    }

    /// <summary>
    /// Once the hold passes, reveals the full new tower, hides the old ones and plays the
    /// completion sound.
    /// </summary>
    private void FuseBegin(float mergeDur)
    {
        if (TimeSinceMerge > mergeDur)
        {
            if (NewTower != null && NewTower.enabled)
            {
                SetVisibility(NewTower, true, true);
            }
            SetVisibility(OTower1, false, false);
            SetVisibility(OTower2, false, false);
            stage++;

            Sound_Complete.PlayOrNull();
        }
    }

    private void FuseEndScale(float mergeDur)
    {
        if (NewTower != null)
        {
            float lerpP = TimeSinceMerge - mergeDur;
            // Damped wobble 1 + 0.2·sin(40t)·0.005^t; at t = 0.5 the amplitude is about 0.014.
            NewTower.transform.localScale = (Vector3.one * (1f + 0.2f * Mathf.Sin(lerpP * 40f) * Mathf.Pow(0.005f, lerpP)));
        }
    }

    private void SetShadowOpacity(ETower tower, float opac)
    {
        if (tower == null)
        {
            return;
        }
        for (int i = 0; i < tower.Shadows.Length; i++)
        {
            tower.Shadows[i].SetAlpha(opac);
        }
    }

    private bool HasTracks()
    {
        return (tracks != null && tracks.Length > 0);
    }

    /// <summary>
    /// Builds max(new, old) tracks, first giving track i the new fragment i. It then greedily pairs
    /// old fragments with free tracks, lowest cost first, and takes a fragment copy for each named
    /// track.
    /// </summary>
    public Track[] GenerateTracks()
    {
        int totalOld = GetOldFragmentCount();
        int totalNew = GetNewFragmentCount();
        Track[] result = new Track[Mathf.Max(totalNew, totalOld)];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = new Track()
            {
                OldFragment = -1,
                NewFragment = (i >= totalNew ? -1 : i),
            };
        }

        TowerFragmentData.FragmentLocation[] itFragmentsOld = new TowerFragmentData.FragmentLocation[totalOld];
        TowerFragmentData.FragmentLocation[] itFragmentsNew = new TowerFragmentData.FragmentLocation[totalNew];
        for (int i = 0; i < totalOld; i++)
        {
            itFragmentsOld[i] = GetOldFragmentById(i);
        }
        for (int i = 0; i < totalNew; i++)
        {
            itFragmentsNew[i] = GetNewFragmentById(i);
        }

        // indexMatch records each old fragment's track (-1 while unmatched); indexMatchFree lists
        // tracks with no old fragment yet.
        int[] indexMatch = new int[totalOld];
        List<int> indexMatchFree = new List<int>();
        for (int i = 0; i < totalOld; i++)
        {
            indexMatch[i] = -1;
        }
        for (int i = 0; i < result.Length; i++)
        {
            indexMatchFree.Add(i);
        }

        // Construct pairs from closest matching positions.
        for (int j = 0; j < totalOld; j++)
        {
            // Each round scans every unmatched old fragment for its cheapest free track and
            // commits only the globally cheapest pair.
            float diffMin = 0;
            int bestOldId = -1;
            int bestTrackId = -1;

            for (int i = 0; i < totalOld; i++)
            {
                TowerFragmentData.FragmentLocation itFragmentOld = itFragmentsOld[i];
                if (indexMatch[i] != -1) continue;
                float itDiffMin = float.MaxValue;
                int itBestTrackId = -1;
                for (int ix = indexMatchFree.Count > 0 ? indexMatchFree.Count : result.Length, k = 0; k < ix; k++)
                {
                    int itTrackId = indexMatchFree.Count > 0 ? indexMatchFree[k] : k;
                    Track track = result[itTrackId];
                    // Tracks with no new fragment cost 10000 plus a random amount below 1, so they
                    // are used last and ties between them vary.
                    float itDiff = 10000f;
                    if (track.NewFragment >= 0)
                    {
                        TowerFragmentData.FragmentLocation itFragmentNew = itFragmentsNew[track.NewFragment];
                        itDiff = (itFragmentOld.Position - itFragmentNew.Position).sqrMagnitude;
                        // Different names add 100 minus 3 per shared leading character, e.g. names
                        // sharing 2 leading characters add 94; null names count as empty.
                        if (itFragmentOld.Name != itFragmentNew.Name)
                        {
                            int itCmpMin = Math.Min((itFragmentOld.Name ?? "").Length, (itFragmentNew.Name ?? "").Length);
                            int itCmp = 0;
                            for (; itCmp < itCmpMin; itCmp++)
                            {
                                if (itFragmentOld.Name[itCmp] != itFragmentNew.Name[itCmp]) break;
                            }
                            itDiff += (100f - itCmp * 3);
                        }
                    }
                    else
                    {
                        itDiff += UnityEngine.Random.value;
                    }
                    if (itDiff < itDiffMin)
                    {
                        itDiffMin = itDiff;
                        itBestTrackId = itTrackId;
                    }
                }
                if (bestTrackId == -1 || itDiffMin < diffMin)
                {
                    diffMin = itDiffMin;
                    bestOldId = i;
                    bestTrackId = itBestTrackId;
                }
            }

            // Stops early if no unmatched old fragment remained to pair.
            if (bestTrackId == -1)
            {
                break;
            }

            indexMatch[bestOldId] = bestTrackId;
            result[bestTrackId].OldFragment = bestOldId;
            indexMatchFree.Remove(bestTrackId);
        }

        // Assemble the data, clone fragments.
        for (int i = 0; i < result.Length; i++)
        {
            string fragmentName;
            // The instance's template is named after the old fragment when one is paired, else the
            // new one.
            if (result[i].OldFragment >= 0)
            {
                var itFragment = GetOldFragmentById(result[i].OldFragment);
                fragmentName = itFragment.Name;
            }
            else
            {
                var itFragment = GetNewFragmentById(result[i].NewFragment);
                fragmentName = itFragment.Name;
            }
            // Tracks whose name is null get no instance.
            if (fragmentName == null) continue;

            TowerFragment goFragment = GetFragmentVisuals(fragmentName);
            // Unknown names fall back to a random template.
            if (goFragment == null) goFragment = Fragments[UnityEngine.Random.Range(0, Fragments.Count)];
            var goFragmentInstance = RequireFragment(goFragment);
            result[i].Fragment = goFragmentInstance;
        }
        return result;
    }

    /// <summary>
    /// Returns go up the ParentMerge chain; the root pools the instance and reparents it under
    /// itself.
    /// </summary>
    private void ReturnFragment(TowerFragment fragment)
    {
        if (ParentMerge != null)
        {
            ParentMerge.ReturnFragment(fragment);
        }
        else
        {
            fragmentPool.Add(fragment);
            fragment.transform.SetParent(transform, false);
        }
    }

    /// <summary>
    /// The root supplies instances and the requester reparents them under itself. Reuse takes the
    /// most recently pooled instance and restyles it with CloneVisuals; an empty pool instantiates
    /// a new copy under this transform.
    /// </summary>
    private TowerFragment RequireFragment(TowerFragment fragPrefab)
    {
        if (ParentMerge != null)
        {
            TowerFragment fragInstance = ParentMerge.RequireFragment(fragPrefab);
            fragInstance.transform.SetParent(transform, false);
            return fragInstance;
        }
        else if (fragmentPool.Count > 0)
        {
            TowerFragment frag = fragmentPool[fragmentPool.Count - 1];
            fragmentPool.RemoveAt(fragmentPool.Count - 1);
            frag.CloneVisuals(fragPrefab);
            return frag;
        }
        else
        {
            return UnityExt.Instantiate<TowerFragment>(fragPrefab, transform, false, true);
        }
    }

    /// <summary>
    /// A null tower is skipped; target must be non-null. Each call moves part of the remaining gap,
    /// using the eased step from StatefulPowerIn for the elapsed time after delay.
    /// </summary>
    private void EaseToward(ETower tower, ETower target, float delay = 0, float duration = 0.3f)
    {
        if (tower == null)
        {
            return;
        }
        tower.transform.position = Vector3.Lerp(tower.transform.position, target.transform.position, Easing.StatefulPowerIn(TimeSinceMerge - delay, Time.deltaTime, duration, 2));
    }

    /// <summary>
    /// Returns the first template whose GameObject name equals name, or null.
    /// </summary>
    public TowerFragment GetFragmentVisuals(string name)
    {
        for (int i = 0; i < Fragments.Count; i++)
        {
            TowerFragment frag = Fragments[i];
            if (frag.name == name) return frag;
        }
        return null;
    }
}
