/*
 * Inspector-only component that points at a texture pack and says whether child objects are
 * included.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BCNode : MonoBehaviour
{
    #region Inspector

    public BCTexturePack TexturePack;

    public bool IncludeChildren = true;

    #endregion
}
