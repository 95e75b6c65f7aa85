/*
 * Animates one patron on a stool, timed by the stool's income schedule. Bind attaches the patron
 * to a stool, or hides it when given null. OnEnable starts the current animation at a random
 * phase. Each LateUpdate measures how long until the stool's next income, picks the Start or Leave
 * animation and works out a fade alpha. Fading swaps the renderers onto material copies made on
 * first use, and OnDestroy frees them.
 */
using UnityEngine;

public class Patron : MonoBehaviour
{
    public Animator Animator;
    public Renderer[] Renderers;

    [System.NonSerialized]
    public ETavStool Stool;
    [System.NonSerialized]
    private Material[] origMaterial;
    [System.NonSerialized]
    private Material[] fadeMaterial;

    public void Bind(ETavStool stool)
    {
        Stool = stool;

        // A null stool deactivates the object, so LateUpdate, which reads Stool without a check,
        // is not called by Unity.
        gameObject.SetActive(stool != null);

        if (stool != null)
        {
            transform.SetParent(stool.transform, false);
        }

        transform.localPosition = Vector3.zero;
        transform.rotation = Quaternion.identity;

        Animator.speed = Random.Range(0.8f, 1.2f);
    }

    public void OnEnable()
    {
        AnimatorStateInfo info = Animator.GetCurrentAnimatorStateInfo(0);
        Animator.Play(info.shortNameHash, 0, Random.value);
    }

    public void LateUpdate()
    {
        // Clip lengths in seconds, scaled by the playback speed. At speed 0.8 the arrival takes
        // 0.875 s.
        float arrDuration = 0.7f / Animator.speed;
        float lvDuration = (1f + 1f / 3f) / Animator.speed;

        double t = Singleton<Game>.Instance.dtime;
        int id = Stool.GetIncomeId(t);
        double arrivalT = Stool.GetIncomeTime(id + 1);
        // Seconds until the next income. Departure treats the cycle as 30 seconds, so it counts
        // the seconds since the cycle began.
        float arrival = (float)(arrivalT - t);
        float departure = 30f - arrival;
        float alpha = 1f;

        // Rerolls the idle flag about five times per second on average, choosing idle 80% of the
        // time.
        if (Random.value < 5f * Time.deltaTime)
        {
            Animator.SetBool("Idle", Random.value < 0.8f);
        }

        AnimatorStateInfo info = Animator.GetNextAnimatorStateInfo(0);
        AnimatorStateInfo current = Animator.GetCurrentAnimatorStateInfo(0);
        if (departure < arrDuration)
        {
            // Example: departure 0.2 gives a Start phase and alpha of 0.2/0.7 ≈ 0.29.
            float time = Mathf.Clamp01(departure / arrDuration);
            // Skips replaying while already in or blending into Start, so the clip is not
            // restarted every frame.
            if (!info.IsName("Start") && !current.IsName("Start"))
            {
                Animator.Play("Start", 0, time);
            }

            alpha *= time;
        }

        if (arrival < lvDuration)
        {
            // Example: arrival 0.5 with lvDuration 1.333 gives phase 0.625 and alpha 0.375.
            float time = Mathf.Clamp01(1f - arrival / lvDuration);
            if (!info.IsName("Leave") && !current.IsName("Leave"))
            {
                Animator.CrossFade("Leave", 0.1f, 0, time);
            }

            alpha *= 1f - time;
        }

        SetAlpha(alpha);
    }

    public void OnDestroy()
    {
        if (fadeMaterial != null)
        {
            for (int i = 0; i < fadeMaterial.Length; i++)
            {
                Destroy(fadeMaterial[i]);
            }
        }
    }

    private void SetAlpha(float alpha)
    {
        // At full alpha the original shared materials go back on, so the copies are used only
        // while fading.
        if (alpha >= 1)
        {
            if (origMaterial != null)
            {
                SetMaterials(origMaterial);
            }
        }
        else
        {
            // The copies are made once per patron and reused by later fades.
            if (origMaterial == null)
            {
                origMaterial = new Material[Renderers.Length];
                fadeMaterial = new Material[Renderers.Length];
                for (int i = 0; i < Renderers.Length; i++)
                {
                    origMaterial[i] = Renderers[i].sharedMaterial;
                    fadeMaterial[i] = new Material(origMaterial[i]);
                }
            }

            SetMaterials(fadeMaterial);
            Color color = Color.white;
            // Multiplying scales all four channels, so the fading patron also darkens.
            color *= alpha;

            for (int i = 0; i < fadeMaterial.Length; i++)
            {
                fadeMaterial[i].color = color;
            }
        }
    }

    private void SetMaterials(Material[] materials)
    {
        for(int i = 0; i < Renderers.Length; i++)
        {
            Renderers[i].sharedMaterial = materials[i];
        }
    }
}
