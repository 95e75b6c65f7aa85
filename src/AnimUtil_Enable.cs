/*
 * After animation each frame, shows each listed item only while the Animator's base layer is in
 * the item's named state and the looped normalized time lies strictly between BeginTime and
 * EndTime; otherwise hides it.
 */
using System;
using UnityEngine;

public class AnimUtil_Enable : MonoBehaviour
{
    [Serializable]
    public struct ItemEnables
    {
        public GameObject Item;
        public string State;
        public float BeginTime;
        public float EndTime;
    }

    private Animator animator;

    public ItemEnables[] Items;

    public void Awake()
    {
        animator = base.GetComponent<Animator>();
    }

    public void LateUpdate()
    {
        AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
        for (int i = 0; i < Items.Length; i++)
        {
            ItemEnables itEn = Items[i];
            bool itEnabled = false;
            if (state.IsName(itEn.State))
            {
                // The modulo keeps looping states in 0..1, e.g. 2.25 becomes 0.25, so the window
                // repeats each loop.
                float itNormalized = state.normalizedTime % 1.0f;
                itEnabled = (itNormalized > itEn.BeginTime && itNormalized < itEn.EndTime);
            }
            itEn.Item.SetActive(itEnabled);
        }
    }
}
