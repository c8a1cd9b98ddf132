// Stand-in for iOS Native (SA.IOSNative.StoreKit, SA.Common.Models, SA.Common.Pattern): a local App Store that answers every purchase as failed (cancelled, not paid), unless a test lets the next one succeed.
using System;
using System.Collections.Generic;

namespace SA.Common.Pattern
{
	public abstract class Singleton<T> where T : class, new()
	{
		static T s_instance;
		public static T Instance { get { return s_instance ?? (s_instance = new T()); } }
	}
}

namespace SA.Common.Models
{
	public class Error
	{
		public int Code { get; private set; }
		public string Message { get; private set; }
		public Error(int code, string message) { Code = code; Message = message; }
	}

	public class Result
	{
		public Error Error { get; protected set; }
		public bool IsSucceeded { get { return Error == null; } }
		public Result() { }
		public Result(Error error) { Error = error; }
	}
}

namespace SA.IOSNative.StoreKit
{
	using SA.Common.Models;
	using SA.Common.Pattern;

	public enum PurchaseState { Purchased, Restored, Deferred, Failed }

	public class Product
	{
		public string Id { get; private set; }
		public bool IsAvailable { get; internal set; }
		public Product(string id) { Id = id; }
	}

	public class PurchaseResult : Result
	{
		public string ProductIdentifier { get; private set; }
		public PurchaseState State { get; private set; }
		public PurchaseResult(string productId, PurchaseState state, Error error = null) : base(error)
		{
			ProductIdentifier = productId;
			State = state;
		}
	}

	public class RestoreResult : Result
	{
		public RestoreResult(Error error = null) : base(error) { }
	}

	public class VerificationResponse
	{
		public string OriginalJSON { get; private set; } = "";
	}

	// Answers come on the next frame.
	public class PaymentManager : Singleton<PaymentManager>
	{
		public static event Action<VerificationResponse> OnVerificationComplete;
		public static event Action<Result> OnStoreKitInitComplete;
		public static event Action<PurchaseResult> OnTransactionComplete;
		public static event Action<RestoreResult> OnRestoreComplete;

		static bool s_succeedNext;

		// TEST ONLY: the next BuyProduct is paid instead of cancelled. Internal, so the game cannot call it, and the
		// start's click skips the stand-ins' non-public members: only a test reaches it.
		internal static void SucceedNextPurchase() { s_succeedNext = true; }

		public List<Product> Products { get; private set; } = new List<Product>();

		public void AddProductId(string productId)
		{
			if (Products.Find(p => p.Id == productId) == null)
				Products.Add(new Product(productId));
		}

		public void LoadStore(bool forceLoad)
		{
			StubServices.NextFrame.Post(() => {
				foreach (Product p in Products)
					p.IsAvailable = true;
				if (OnStoreKitInitComplete != null) OnStoreKitInitComplete(new Result());
			});
		}

		public void BuyProduct(string productId)
		{
			bool paid = s_succeedNext;
			s_succeedNext = false;
			UnityEngine.Debug.Log("StoreKit stand-in: purchase of " + productId + (paid ? " paid (test)" : " not paid"));
			PurchaseResult res = paid ? new PurchaseResult(productId, PurchaseState.Purchased)
				: new PurchaseResult(productId, PurchaseState.Failed, new Error(2, "Payment cancelled: the stand-in store takes no payment"));
			StubServices.NextFrame.Post(() => { if (OnTransactionComplete != null) OnTransactionComplete(res); });
		}

		// Nothing is kept pending, so there is nothing to finish.
		public void FinishTransaction(string productIdentifier) { }
	}
}
