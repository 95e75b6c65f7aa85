/// <summary>
/// What the store listener hands on: products are ready, or a product was bought.
/// </summary>
public interface IPurchaseInterface {
    void NotifyProductsReady();
    void NotifyProductPurchased(string productId);
}
