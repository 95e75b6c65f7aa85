using UnityEngine;

/// <summary>
/// The products offered in the store, loaded from Resources by PurchaseManager.
/// </summary>
public class PurchaseItems : ScriptableObject {
    public TechItem.IAPData[] Items;
}
