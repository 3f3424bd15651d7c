// Stand-in for Unity IAP (UnityEngine.Purchasing): the store, which answers every purchase unpaid.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public enum PurchaseProcessingResult { Complete, Pending }

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class StandInStore : IStoreController, IExtensionProvider
	{
		static StandInStore current;

		IStoreListener listener;

		public ProductCollection products { get; private set; }

		internal static void Open(IStoreListener listener, List<ProductDefinition> definitions)
		{
			current = new StandInStore();
			current.listener = listener;
			current.products = new ProductCollection();
			foreach (ProductDefinition def in definitions)
				current.products.Add(new Product(def, new ProductMetadata(0.01m, "$0.01")));
			listener.OnInitialized(current, current);
		}

		// Nobody pays here: every purchase fails as declined.
		public void InitiatePurchase(Product product)
		{
			listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}

		// For tests only: approves a purchase of the product with this id (as given to AddProduct)
		// by calling the listener's ProcessPurchase, as a paying store would. Nothing in src/ or the host calls it.
		public static PurchaseProcessingResult ApprovePurchase(string productId)
		{
			return current.listener.ProcessPurchase(new PurchaseEventArgs(current.products.WithID(productId)));
		}
	}
}
