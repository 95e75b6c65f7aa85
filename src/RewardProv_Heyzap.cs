/*
 * Declares a provider that adds nothing of its own to its base classes.
 */
using UnityEngine;

public class RewardProv_Heyzap : RewardProvider_OnResult
{
}
