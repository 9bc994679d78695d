// Stands in for Unity IAP (UnityEngine.Purchasing): the store knows the products it was configured with and answers every purchase as unpaid; only CompletePurchase, which no game code calls, reports a paid one.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable = 0,
		NonConsumable = 1,
		Subscription = 2
	}

	public enum PurchaseProcessingResult
	{
		Complete = 0,
		Pending = 1
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable = 0,
		ExistingPurchasePending = 1,
		ProductUnavailable = 2,
		SignatureInvalid = 3,
		UserCancelled = 4,
		PaymentDeclined = 5,
		DuplicateTransaction = 6,
		Unknown = 7
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable = 0,
		NoProductsAvailable = 1,
		AppNotKnown = 2
	}

	public interface IPurchasingModule
	{
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<KeyValuePair<string, ProductType>> products = new List<KeyValuePair<string, ProductType>>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.RemoveAll(p => p.Key == id);
			products.Add(new KeyValuePair<string, ProductType>(id, type));
			return this;
		}
	}

	public class Product
	{
		internal Product(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		internal readonly string id;
		internal readonly ProductType type;

		/// <summary>
		/// Always true here, whereas Unity takes this from what the store reports for the product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public class ProductCollection
	{
		private readonly Product[] products;

		internal ProductCollection(Product[] products)
		{
			this.products = products;
		}

		public Product[] all { get { return products; } }

		public Product WithID(string id)
		{
			return Array.Find(products, p => p.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public static class UnityPurchasing
	{
		private class StoreController : IStoreController, IExtensionProvider
		{
			internal IStoreListener listener;

			public ProductCollection products { get; internal set; }

			public void InitiatePurchase(Product product, string payload)
			{
				// Unity opens the store's purchase flow here; this stub never charges and always
				// answers at once with UserCancelled, so ProcessPurchase is never reached from
				// this call.
				listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
			}
		}

		private static StoreController store;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			store = new StoreController
			{
				listener = listener,
				products = new ProductCollection(builder.products.ConvertAll(p => new Product(p.Key, p.Value)).ToArray())
			};
			// Called at once, before Initialize returns, whereas Unity calls OnInitialized later,
			// once the store has answered.
			listener.OnInitialized(store, store);
		}

		// The store reports a paid purchase of the product with this receipt. No game code calls this: a test does.
		public static PurchaseProcessingResult CompletePurchase(string productId, string receipt)
		{
			Product product = store.products.WithID(productId);
			product.receipt = receipt;
			return store.listener.ProcessPurchase(new PurchaseEventArgs(product));
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
	}
}
