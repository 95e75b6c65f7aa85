using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Receives Unity IAP's callbacks, keeps the store controller and extensions, and hands products
/// ready and purchases on to the interface set; before one is set it keeps the store state only.
/// </summary>
public class StoreListener : IStoreListener {
    public IStoreController m_StoreController;
    public IExtensionProvider m_StoreExtensionProvider;
    private IPurchaseInterface purchaseInterface;

    public void SetInterface(IPurchaseInterface purchaseInterface) {
        this.purchaseInterface = purchaseInterface;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        Debug.Log("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        if (purchaseInterface != null) {
            purchaseInterface.NotifyProductsReady();
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// With no interface set yet the purchase is left pending, so the store delivers it again
    /// later instead of it being lost.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        string productId = args.purchasedProduct.definition.id;
        if (purchaseInterface == null) {
            Debug.Log(string.Format("ProcessPurchase: PENDING. No receiver for product: '{0}'", productId));
            return PurchaseProcessingResult.Pending;
        }
        Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", productId));
        purchaseInterface.NotifyProductPurchased(productId);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.id, failureReason));
    }
}
