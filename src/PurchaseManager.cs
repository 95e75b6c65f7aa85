/*
 * Registers the in-app products listed in the IAPs resource with Unity IAP and passes store
 * results on to the tech items that sell them. The static listener and the one-shot flags are
 * shared across instances, so purchasing is set up at most once per process, either early through
 * BeginPreload or later from the load queue. BeginLoading puts Initialise1 on Scene's load queue,
 * which runs one entry per LateUpdate. Initialise1 builds the flat Items array that every later
 * lookup and product update relies on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseManager : Singleton<PurchaseManager>, IPurchaseInterface {
    public static readonly string ResourcePath = "Assets/Resources/";
    public static readonly string IAPPath = "IAPs";
    public static readonly string IAPEXT = ".asset";
    public Technology[] Technologies;
    public TechItem[] Items;
    public Game Game;
    /// <summary>
    /// Static, so the store controller it holds stays available to any PurchaseManager instance,
    /// including one created after the preload began.
    /// </summary>
    private static StoreListener listener = new StoreListener();
    private static bool beganLoading = false;
    /// <summary>
    /// Set before the configuration is built, so a failed or still-pending initialisation is never
    /// started a second time.
    /// </summary>
    private static bool attemptedInitialise = false;

    public PurchaseManager() {
    }

    public void Awake() {
        // Points the shared listener's notifications at this instance.
        listener.SetInterface(this);
    }

    public void NotifyProductsReady() {
        UpdateProducts();
    }

    /// <summary>
    /// Resolves the store id to an item and level with GetItemById; unknown ids are only logged.
    /// </summary>
    public void NotifyProductPurchased(string productId) {
        int level = -1;
        TechItem item = GetItemById(productId, out level);
        if (item != null) {
            NotifyPurchase(item, level);
        } else {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", productId));
        }
    }

    /// <summary>
    /// Finds the technology whose item list holds this exact item reference, notifies the first
    /// match and stops; an item owned by no technology logs an error.
    /// </summary>
    public void NotifyPurchase(TechItem item, int level) {
        for (int i = 0; i < Technologies.Length; ++i) {
            var tech = Technologies[i];
            for (int j = 0; j < tech.Items.Length; ++j) {
                if (tech.Items[j] == item) {
                    tech.NotifyPurchased(item, null);
                    return;
                }
            }
        }
        Debug.LogError("Unable to find item " + item);
    }

    /// <summary>
    /// Every technology's items, in order, go into one array. Items must be built before
    /// UpdateProducts runs, since that reads Items.Length without a null check.
    /// </summary>
    private void RequireItems() {
        var all = new List<TechItem>();
        for (int i = 0; i < Technologies.Length; ++i) {
            var tech = Technologies[i];
            for (int j = 0; j < tech.Items.Length; ++j) {
                all.Add(tech.Items[j]);
            }
        }
        Items = all.ToArray();
    }

    /// <summary>
    /// Static so SplashScript can start store setup before any PurchaseManager exists.
    /// </summary>
    public static void BeginPreload() {
        InitializeListener();
    }
    
    public void BeginLoading() {
        if (beganLoading) {
            return;
        }
        beganLoading = true;
        
        // Null queue entries make Scene spend a frame doing nothing, which spaces the steps out.
        Scene.Instance.AddLoadItem(Initialise1);
        Scene.Instance.AddLoadItem(null);    
    }

    void Initialise1() {
        RequireItems();
        
        // When the preload has already produced a controller, product data is pushed now and
        // nothing more is queued. Otherwise InitializeListener is queued, which returns at once if
        // the preload already tried.
        if(listener.m_StoreController != null) {
            UpdateProducts(listener.m_StoreController);
            return;
        }
        Scene.Instance.AddLoadItem(null);
        Scene.Instance.AddLoadItem(InitializeListener);
        Scene.Instance.AddLoadItem(null);
    }

    private static void InitializeListener() {
        if (attemptedInitialise) {
            return;
        }
        attemptedInitialise = true;
        if (IsPurchasingInitialised()) {
            return;
        }
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        var items = Resources.Load<PurchaseItems>(IAPPath);
        for (int i = 0; i < items.Items.Length; ++i) {
            var item = items.Items[i];
            var ids = new IDs();
            // Each store-specific id is added only when set; ProductId stays the shared id that
            // GetItemById matches.
            if (!string.IsNullOrEmpty(item.ProductIdApple)) {
                ids.Add(item.ProductIdApple, AppleAppStore.Name);
            }
            if (!string.IsNullOrEmpty(item.ProductIdGoogle)) {
                ids.Add(item.ProductIdGoogle, GooglePlay.Name);
            }
            if (!string.IsNullOrEmpty(item.ProductIdMicrosoft)) {
                ids.Add(item.ProductIdMicrosoft, WinRT.Name);
            }
            builder.AddProduct(item.ProductId, ToProductType(item.IsConsumable), ids);
        }
        // Runs asynchronously; results come back through the listener.
        UnityPurchasing.Initialize(listener, builder);
    }

    static ProductType ToProductType(bool isConsumable) {
        return isConsumable
            ? ProductType.Consumable
            : ProductType.NonConsumable;
    }

    /// <summary>
    /// Both the controller and the extension provider must be present; the restore path needs the
    /// latter.
    /// </summary>
    public static bool IsPurchasingInitialised() {
        return listener.m_StoreController != null
            && listener.m_StoreExtensionProvider != null;
    }
    
    /// <summary>
    /// Failures are logged and swallowed. A successful start only begins the purchase, and the item
    /// is credited later through NotifyProductPurchased.
    /// </summary>
    public void PurchaseProductID(string productId) {
        try {
            if (IsPurchasingInitialised()) {
                Product product = listener.m_StoreController.products.WithID(productId);
                if (product != null && product.availableToPurchase) {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    listener.m_StoreController.InitiatePurchase(product);
                } else {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            } else {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        } catch(Exception e) {
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }

    /// <summary>
    /// True means a restore was started, not that anything was restored. It runs only on iPhone and
    /// macOS players, using the Apple extension.
    /// </summary>
    public bool RestorePurchases() {
        if (IsPurchasingInitialised() == false) {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return false;
        }

        if (PlatformSupportsRestore(Application.platform)) {
            Debug.Log("RestorePurchases started ...");
            var apple = listener.m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
            return true;
        } else {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            return false;
        }
    }

    private void UpdateProducts() {
        UpdateProducts(listener.m_StoreController);
    }

    private void UpdateProducts(IStoreController controller) {
        if (controller == null) {
            return;
        }
        var products = controller.products;
        if (products == null) {
            return;
        }
        UpdateProducts(products.all);
    }

    /// <summary>
    /// Every product is offered to every item, so each item must ignore products that are not its
    /// own.
    /// </summary>
    private void UpdateProducts(Product[] products) {
        if (products == null) {
            return;
        }
        for (int i = 0; i < products.Length; ++i) {
            for (int j = 0; j < Items.Length; ++j) {
                Items[j].PushProductData(products[i]);
            }
        }
    }

    /// <summary>
    /// For each item, the default IAP id is checked first and gives level -1, then each level from
    /// 0 to MaxLevels-1. The first match wins, so an id on an item's level 2 data returns that item
    /// with level 2.
    /// </summary>
    TechItem GetItemById(string id, out int level) {
        if (Items != null) {
            for (int i = 0; i < Items.Length; ++i) {
                var item = Items[i];
                if (item.Default.IAP.ProductId == id) {
                    level = -1;
                    return item;
                }
                for (int j = 0; j < item.MaxLevels; ++j) {
                    var data = item.GetLevelData(j);
                    if (data.IAP.ProductId == id) {
                        level = j;
                        return item;
                    }
                }
            }
        }

        level = -1;
        return null;
    }

    public static bool PlatformSupportsRestore(RuntimePlatform platform) {
        return platform == RuntimePlatform.IPhonePlayer
            || platform == RuntimePlatform.OSXPlayer;
    }
}
