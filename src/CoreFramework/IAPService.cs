/*
 * Wraps the store. At service start-up it registers every product of the default catalogue and
 * starts store initialisation, which answers later through the IStoreListener methods. Callers
 * queue work with CallWhenInitialised, then read products or start a purchase. The single pending
 * purchase callback is shared state, resolved by ProcessPurchase or OnPurchaseFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace CoreFramework
{
	public enum PurchaseStatus
	{
		Complete,
		InvalidReceipt,
		Failed
	}

	public sealed class IAPProductData
	{
		public string m_id;
		public string m_localisedTitle;
		public string m_localisedDescription;
		public string m_localisedPriceString;
	}

	/// <summary>
	/// In-app products through the store: the products of the game's IAP catalogue, ready once the
	/// store has answered. One purchase at a time.
	/// </summary>
	public class IAPService : Service, IStoreListener
	{
		IStoreController m_storeController;
		event Action OnInitialised;
		Action<PurchaseStatus> m_purchaseCallback;

		public event Action OnPurchaseMade;

		public override void OnCompleteInitialisation()
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (ProductCatalogItem item in ProductCatalog.LoadDefaultCatalog().allProducts)
			{
				builder.AddProduct(item.id, item.type);
			}
			UnityPurchasing.Initialize(this, builder);
		}

		public void CallWhenInitialised(Action callback)
		{
			// The controller is set only in OnInitialized, so having one means the store has
			// answered successfully.
			if (m_storeController != null)
			{
				callback.SafeInvoke();
			}
			else
			{
				OnInitialised += callback;
			}
		}

		public List<IAPProductData> GetProducts()
		{
			// Reads the controller directly, so call it from inside CallWhenInitialised.
			return m_storeController.products.all.Select(product => new IAPProductData
			{
				m_id = product.definition.id,
				m_localisedTitle = product.metadata.localizedTitle,
				m_localisedDescription = product.metadata.localizedDescription,
				m_localisedPriceString = product.metadata.localizedPriceString
			}).ToList();
		}

		public void BuyProductID(string productID, Action<PurchaseStatus> callback)
		{
			// A purchase started before the store is ready, or while another is pending, is
			// answered at once with Failed. A pending purchase keeps its callback.
			if (m_storeController == null || m_purchaseCallback != null)
			{
				callback.SafeInvoke(PurchaseStatus.Failed);
				return;
			}
			m_purchaseCallback = callback;
			m_storeController.InitiatePurchase(productID);
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			m_storeController = controller;
			Action callbacks = OnInitialised;
			OnInitialised = null;
			callbacks.SafeInvoke();
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.LogWarning("Store unavailable: " + error);
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			// A purchase counts as Complete only if it has a receipt. OnPurchaseMade fires before
			// the buyer's callback, and the store is told Complete either way.
			bool valid = args.purchasedProduct.hasReceipt;
			if (valid)
			{
				OnPurchaseMade.SafeInvoke();
			}
			EndPurchase(valid ? PurchaseStatus.Complete : PurchaseStatus.InvalidReceipt);
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
		{
			EndPurchase(PurchaseStatus.Failed);
		}

		void EndPurchase(PurchaseStatus status)
		{
			// Clears the pending callback before invoking it, so that callback may start the next
			// purchase.
			Action<PurchaseStatus> callback = m_purchaseCallback;
			m_purchaseCallback = null;
			callback.SafeInvoke(status);
		}
	}
}
