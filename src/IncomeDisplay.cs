/*
 * Floating, pooled income label that sums resource amounts and then animates itself away. Create
 * takes an instance from the pool, positions it, resets it with NotifyCreate and passes the first
 * amount through AddAmount. Later AddAmount calls on the same instance raise the total and restart
 * its fade. LateUpdate drives the rise, scale, wobble and fade from createTime and augmentTime,
 * and returns the instance to its pool once the fade completes.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using TMPro;

public class IncomeDisplay : MonoBehaviour, IPrefabPooled<IncomeDisplay>
{
    public TextMeshPro TextMesh;
    public SpriteRenderer Icon;
    /// <summary>
    /// augmentTime starts at -1, and TimeSinceAction ignores it while it is negative, so the fade
    /// is timed from creation alone.
    /// </summary>
    private float createTime = -1f;
    private float augmentTime = -1f;
    public float TimeSinceCreated
    {
        get
        {
            return Time.time - createTime;
        }
    }
    public float TimeSinceAugment
    {
        get
        {
            return Time.time - augmentTime;
        }
    }
    public float TimeSinceAction
    {
        get
        {
            float time = TimeSinceCreated;
            if (augmentTime >= 0f)
            {
                time = Mathf.Min(time, TimeSinceAugment);
            }
            return time;
        }
    }
    public string Text
    {
        get
        {
            return TextMesh.text;
        }
        set
        {
            TextMesh.text = value;
        }
    }
    public double Amount { get; private set; }
    public float RaiseHeight = 2f;
    public bool FaceCamera = true;
    public void NotifyCreate()
    {
        createTime = Time.time;
        TextMesh.transform.rotation = Singleton<Scene>.Instance.CameraManager.MainCamera.transform.rotation;
        Amount = 0.0;
    }
    public void AddAmount(ResourceSet amount)
    {
        Amount += amount.Amount;
        // Amounts added in the creation frame, such as the one from Create, leave augmentTime
        // alone, so only later additions trigger the wobble and push back the fade.
        if (createTime != Time.time)
        {
            augmentTime = Time.time;
        }
        // The label shows the running total, not the latest increment; without an Icon, a '+'
        // prefix is added in front of it.
        string str = UIGame.StringifyValue(Amount, true);
        if (Icon != null)
        {
            Icon.sprite = Singleton<Game>.Instance.GetResourceIcon(amount);
        }
        else
        {
            str = "+" + str;
        }
        Text = str;
    }
    public void SetText(string text)
    {
        Text = text;
    }
    public void LateUpdate()
    {
        float t = Mathf2.Unlerp(0f, 0.6f, TimeSinceCreated);
        float timeSinceAugment = TimeSinceAugment;
        float fadeT = Mathf2.Unlerp(0f, 0.6f, TimeSinceAction);
        Transform textTransform = TextMesh.transform;
        textTransform.localPosition = Vector3.up * Easing.PowerOut(0f, RaiseHeight, 5f, t);
        // The wobble term 0.3*sin(60t)*0.001^t decays fast: at t = 0.5 s after an augment its
        // amplitude is about 0.3*0.032, roughly 0.009.
        textTransform.localScale = Vector3.one * Easing.PowerOut(0f, 1f, 5f, t) * (1f + 0.3f * Mathf.Sin(timeSinceAugment * 60f) * Mathf.Pow(0.001f, timeSinceAugment));
        float a = Easing.PowerIn(1f, 0f, 4f, fadeT);
        TextMesh.color = TextMesh.color.SetA(a);
        if (Icon != null)
        {
            Icon.color = Icon.color.SetA(a);
        }
        // fadeT is measured from the later of creation and the last augment, so every new amount
        // keeps the label alive for another full fade span.
        if (fadeT >= 1f)
        {
            this.Return();
        }
    }
    public IncomeDisplay PrefabParent { get; set; }
    public List<IncomeDisplay> Pool { get; set; }
    /// <summary>
    /// Called on the prefab, so the pooled copy is positioned and initialised, not this object.
    /// </summary>
    public void Create(Transform parent, Vector3 pos, ResourceSet amount)
    {
        IncomeDisplay incomeDisplay = this.InstantiatePooled(parent, true);
        incomeDisplay.transform.position = pos;
        incomeDisplay.NotifyCreate();
        incomeDisplay.AddAmount(amount);
    }
}
