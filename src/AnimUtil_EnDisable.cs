/*
 * Sets the GameObject at an index in Objects active, inactive, or to the opposite of its own
 * activeSelf.
 */
using UnityEngine;

public class AnimUtil_EnDisable : MonoBehaviour
{
    public GameObject[] Objects;

    public void SetEnable(int id)
    {
        Objects[id].SetActive(true);
    }

    public void SetDisable(int id)
    {
        Objects[id].SetActive(false);
    }

    public void SetToggle(int id)
    {
        GameObject obj = Objects[id];
        obj.SetActive(!obj.activeSelf);
    }
}
