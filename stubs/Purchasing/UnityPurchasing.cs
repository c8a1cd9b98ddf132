// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store that lists the configured products and answers every purchase as not paid (cancelled), unless a test lets the next one succeed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
	}

	public interface IPurchasingModule { }
	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static StandardPurchasingModule s_instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return s_instance; }
	}

	public class ProductDefinition
	{
		public string id;
		public string storeSpecificId;
		public ProductType type;
		public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
	}

	public class ProductMetadata
	{
		// The local store has no price list; it shows the fixed test price Unity's editor store shows.
		public string localizedPriceString = "$0.01";
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public Product(ProductDefinition d) { definition = d; metadata = new ProductMetadata(); }
	}

	public class ProductCollection
	{
		List<Product> m_list;
		public ProductCollection(List<Product> list) { m_list = list; }
		public Product WithID(string id) { return m_list.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		public PurchaseEventArgs(Product p) { purchasedProduct = p; }
	}

	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		// Answers at once: the local store is always reachable.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<Product> list = builder.products.ConvertAll(d => new Product(d));
			if (list.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			StubStore store = new StubStore(listener, new ProductCollection(list));
			listener.OnInitialized(store, store);
		}
	}

	// The local store. Purchases answer on the next frame.
	public class StubStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		static bool s_succeedNext;

		// TEST ONLY: the next purchase (of any store listener) succeeds instead of being cancelled. Internal, so the
		// game cannot call it, and the start's click skips the stand-ins' non-public members: only a test reaches it.
		internal static void SucceedNextPurchase() { s_succeedNext = true; }

		IStoreListener m_listener;
		public ProductCollection products { get; private set; }

		public StubStore(IStoreListener listener, ProductCollection list) { m_listener = listener; products = list; }

		public void InitiatePurchase(Product product)
		{
			bool paid = s_succeedNext;
			s_succeedNext = false;
			Debug.Log("Store stand-in: purchase of " + product.definition.id + (paid ? " paid (test)" : " not paid"));
			StubServices.NextFrame.Post(() => {
				if (paid)
					m_listener.ProcessPurchase(new PurchaseEventArgs(product));
				else
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
			});
		}

		public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

		// Nothing was ever paid, so there is nothing to restore.
		public void RestoreTransactions(Action<bool> callback)
		{
			StubServices.NextFrame.Post(() => { if (callback != null) callback(true); });
		}
	}
}
