/*
 * Mirrors this component's enabled state onto every object in Others, activating them on enable
 * and deactivating them on disable.
 */
using UnityEngine;

public class ProxyEnable : MonoBehaviour
{
    public GameObject[] Others;

    public void OnEnable()
    {
        SetEnable(true);
    }

    public void OnDisable()
    {
        SetEnable(false);
    }

    private void SetEnable(bool enable)
    {
        for (int i = 0; i < Others.Length; i++)
        {
            Others[i].SetActive(enable);
        }
    }
}
