// Stands in for the StoreKit in-app purchase plug-in (native iOS store binding).
// No store can be reached here, so every purchase is answered unpaid (purchaseFailed);
// only a test's own call to StoreKitManager.RaisePurchaseSuccessful makes one succeed.
using System;
using System.Collections.Generic;

namespace StoreKit
{
	public class StoreKitProduct
	{
		public string productIdentifier;
		public string title;
		public string price;
		public string currencySymbol;
	}

	public class StoreKitTransaction
	{
		public string productIdentifier;
		public string base64EncodedTransactionReceipt;
		public int quantity;
	}

	public static class StoreKitBinding
	{
		public static List<string> Calls = new List<string>();

		// Catalogue of the point packs: identifier, title, price (US dollars).
		static string[,] catalogue = new string[,] {
			{ "10005", "50 C", "4.99" },
			{ "10010", "125 C", "9.99" },
			{ "10025", "350 C", "24.99" },
			{ "10050", "800 C", "49.99" },
			{ "10100", "2000 C", "99.99" }
		};

		/// <summary>
		/// Transactions paid but not yet finished by completeAndRecordTransaction.
		/// </summary>
		internal static List<StoreKitTransaction> saved = new List<StoreKitTransaction>();

		static void Record(string call)
		{
			Calls.Add(call);
			Console.WriteLine("StoreKit: " + call);
		}

		public static void init(string appId, bool sandbox)
		{
			Record("init " + appId + " " + sandbox);
		}

		public static bool canMakePayments()
		{
			return true;
		}

		/// <summary>
		/// Answers with one product per comma-separated identifier.
		/// </summary>
		public static void requestProductData(string productIdentifiers)
		{
			Record("requestProductData " + productIdentifiers);
			List<StoreKitProduct> list = new List<StoreKitProduct>();
			foreach (string id in productIdentifiers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				StoreKitProduct p = new StoreKitProduct();
				p.productIdentifier = id.Trim();
				p.title = p.productIdentifier;
				p.price = "0.99";
				p.currencySymbol = "$";
				for (int i = 0; i < catalogue.GetLength(0); i++)
				{
					if (catalogue[i, 0] == p.productIdentifier)
					{
						p.title = catalogue[i, 1];
						p.price = catalogue[i, 2];
					}
				}
				list.Add(p);
			}
			StoreKitManager.RaiseProductListReceived(list);
		}

		/// <summary>
		/// No payment can be taken here: the purchase fails and nothing is saved.
		/// </summary>
		public static void purchaseProduct(string productIdentifier, int quantity)
		{
			Record("purchaseProduct " + productIdentifier + " " + quantity);
			StoreKitManager.RaisePurchaseFailed("Payment is not available: " + productIdentifier + " was not bought.");
		}

		/// <summary>
		/// Finishes the saved transaction with this receipt, so it is no longer resent.
		/// </summary>
		public static void completeAndRecordTransaction(string receipt)
		{
			Record("completeAndRecordTransaction " + receipt);
			saved.RemoveAll(t => t.base64EncodedTransactionReceipt == receipt);
		}

		public static List<StoreKitTransaction> getAllSavedTransactions()
		{
			Record("getAllSavedTransactions");
			return new List<StoreKitTransaction>(saved);
		}
	}

	public static class StoreKitManager
	{
		public delegate void ProductListReceivedEventHandler(List<StoreKitProduct> productList);
		public delegate void StoreKitErrorEventHandler(string error);
		public delegate void PurchaseSuccessfulEventHandler(string productIdentifier, string receipt, int quantity);

		public static event ProductListReceivedEventHandler productListReceived;
		public static event StoreKitErrorEventHandler productListRequestFailed;
		public static event StoreKitErrorEventHandler purchaseFailed;
		public static event StoreKitErrorEventHandler purchaseCancelled;
		public static event PurchaseSuccessfulEventHandler purchaseSuccessful;

		internal static void RaiseProductListReceived(List<StoreKitProduct> list)
		{
			if (productListReceived != null)
				productListReceived(list);
		}

		internal static void RaisePurchaseFailed(string error)
		{
			if (purchaseFailed != null)
				purchaseFailed(error);
		}

		/// <summary>
		/// For tests only: a paid purchase as the store reports it; the transaction stays saved
		/// until completeAndRecordTransaction.
		/// </summary>
		public static void RaisePurchaseSuccessful(string productIdentifier, string receipt, int quantity)
		{
			StoreKitTransaction t = new StoreKitTransaction();
			t.productIdentifier = productIdentifier;
			t.base64EncodedTransactionReceipt = receipt;
			t.quantity = quantity;
			StoreKitBinding.saved.Add(t);
			if (purchaseSuccessful != null)
				purchaseSuccessful(productIdentifier, receipt, quantity);
		}
	}
}
