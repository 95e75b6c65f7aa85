/*
 * Drives a tutorial hand that guides the player along a chain of UI targets. The goal is the last
 * entry in Targets. Each LateUpdate the hand presses the furthest reachable step, and the chain
 * ends once the goal page is open. The Hand_ methods cancel any chain and drive the hand directly
 * for one-off press or drag animations.
 */
using UnityEngine;

public class Breadcrumbs : MonoBehaviour
{
    public HandPointer HandPrefab;

    [System.NonSerialized] public Component[]	Targets;
    [System.NonSerialized] public HandPointer	Hand;

    public void SetTargets(params Component[] targets)
    {
        if (Targets != null && Hand != null)
        {
            Hand.Stop();
        }

        Targets = targets;
    }

    /// <summary>
    /// Maps a target to the control to press to reach it: a tab to its button, the tavern page to
    /// the world's tavern button, and the world page to the tavern's close button.
    /// </summary>
    public Component TranslateTarget(Component target)
    {
        if (target is UITab)
            return ((UITab)target).Button;
        if (target is UITavern)
            return Singleton<Game>.Instance.GameUI.WorldUI.BTN_Tavern;
        if (target is UIWorld)
            return Singleton<Game>.Instance.GameUI.TavernUI.BTN_Close;
        return target;
    }
    
    public void LateUpdate()
    {
        if (Targets != null)
        {
            // Only UIPage goals are understood; an active goal page ends the guidance.
            var target = Targets[Targets.Length - 1];
            
            var stopHand = false;
            if (target is UIPage)
                stopHand = ((UIPage)target).IsActive;
            else
                Debug.LogError("Unknown target type " + target);

            if (stopHand)
                SetTargets(null);
        }

        if (Targets != null)
        {
            var targetId = Targets.Length - 1;
            // Walks from the goal back toward the start and stops at the first step whose control
            // is active itself (activeSelf, parents ignored).
            for (; targetId >= 0; targetId--)
            {
                var target = TranslateTarget(Targets[targetId]);
                
                var go = target.gameObject;
                if (go.activeSelf)
                    break;
            }

            if (targetId == -1)
            {
                if (Hand != null)
                    Hand.Stop();
            }
            else
            {
                RequireHand();
                
                var target = TranslateTarget(Targets[targetId]);
                var curTarget = (Hand.Targets != null && Hand.Targets.Length > 0) ? Hand.Targets[0] : null;

                // The press animation restarts only when the target changes, not every frame.
                if (curTarget != target)
                    Hand.DoPressAnim(target);
            }
        }
    }

    void RequireHand()
    {
        // The hand is cloned once under the prefab's parent and then reused.
        if (Hand == null)
            Hand = HandPrefab.Instantiate(HandPrefab.transform.parent);
    }

    public void Hand_DoDragAnim(params Component[] components)
    {
        Targets = null;

        if (components == null || components.Length < 1)
        {
            Hand_Stop();
        }
        else
        {
            RequireHand();
            Hand.DoDragAnim(components);
        }
    }

    public void Hand_DoPressAnim(params Component[] components)
    {
        Targets = null;

        if (components == null || components.Length < 1)
        {
            Hand_Stop();
        }
        else
        {
            RequireHand();
            Hand.DoPressAnim(components);
            
            var target = (components != null && components.Length > 0) ? components[0] : null;
            
            if (target != null)
            {
                // Targets with world y below 1 get the hand rotated to 140.
                if (target.transform.position.y < 1)
                    Hand.SetRotation(140);
            }
        }
    }

    public void Hand_Stop()
    {
        if (Hand != null)
            Hand.Stop();
    }
}
