// Stand-in for Unity IAP (UnityEngine.Purchasing): a store with no payment behind it; it lists the products asked for and answers every purchase unpaid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown,
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public static class WinRT
	{
		public const string Name = "WinRT";
	}

	/// <summary>Store-specific ids of one product, by store name.</summary>
	public class IDs
	{
		private readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
			{
				ids[store] = id;
			}
		}
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id)
		{
			this.id = id;
		}

		public string id { get; private set; }
	}

	/// <summary>
	/// What the store lists for a product. No store lists anything here, so the texts are empty.
	/// </summary>
	public class ProductMetadata
	{
		public string localizedPriceString { get { return string.Empty; } }
		public string localizedTitle { get { return string.Empty; } }
		public string localizedDescription { get { return string.Empty; } }
	}

	public class Product
	{
		public Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata();
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }

		public bool availableToPurchase { get { return true; } }
	}

	public class ProductCollection
	{
		public ProductCollection(Product[] products)
		{
			all = products;
		}

		public Product[] all { get; private set; }

		public Product WithID(string id)
		{
			return Array.Find(all, p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Test-only: set by a test's own code to have the store take payment, so a purchase is
		/// processed. Nothing in the game, the start or a setting sets it; left false, every
		/// purchase fails unpaid.
		/// </summary>
		public static bool TestPurchasesSucceed;

		/// <summary>
		/// Initialises at once: the listener gets a controller listing exactly the builder's products.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Product[] products = builder.products.ConvertAll(d => new Product(d)).ToArray();
			listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
		}

		private class StoreController : IStoreController
		{
			private readonly IStoreListener listener;

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product)
			{
				if (TestPurchasesSucceed)
				{
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
				else
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				}
			}
		}

		private class ExtensionProvider : IExtensionProvider
		{
			private readonly AppleExtensions apple = new AppleExtensions();

			public T GetExtension<T>() where T : IStoreExtension
			{
				return apple is T extension ? extension : default(T);
			}
		}

		/// <summary>Nothing was ever bought here, so a restore finds nothing.</summary>
		private class AppleExtensions : IAppleExtensions
		{
			public void RestoreTransactions(Action<bool> callback)
			{
				callback(false);
			}
		}
	}
}
