// Stand-in for Unity IAP (UnityEngine.Purchasing and its Security namespace): an unpaid store in
// memory. Initialising answers on the next frame with the builder's products, described by the
// "IAPProductCatalog" text asset; every purchase is declined unless a test called PayNextPurchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		/// <summary>
		/// Unity also has Subscription; this stub offers only these two product types.
		/// </summary>
		Consumable,
		NonConsumable
	}

	public enum PurchaseProcessingResult
	{
		/// <summary>
		/// Unity also has Pending, which leaves a purchase open until it is confirmed; here
		/// Complete is the only result.
		/// </summary>
		Complete
	}

	public enum PurchaseFailureReason
	{
		ProductUnavailable,
		PaymentDeclined
	}

	public enum InitializationFailureReason
	{
		NoProductsAvailable
	}

	public interface IPurchasingModule { }

	public interface IExtensionProvider { }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public sealed class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

		StandardPurchasingModule() { }

		public static StandardPurchasingModule Instance()
		{
			return s_instance;
		}
	}

	public sealed class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

		ConfigurationBuilder() { }

		public static ConfigurationBuilder Instance(IPurchasingModule module)
		{
			// The module argument is ignored here, whereas Unity builds the configuration from the
			// module's stores.
			return new ConfigurationBuilder();
		}

		/// <summary>Adding an ID twice keeps the first definition.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!m_products.Any(p => p.id == id))
			{
				m_products.Add(new ProductDefinition(id, type));
			}
			return this;
		}
	}

	public sealed class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}

		public string id { get; }
		public ProductType type { get; }
	}

	public sealed class ProductMetadata
	{
		public ProductMetadata(string localizedPriceString, string localizedTitle, string localizedDescription)
		{
			this.localizedPriceString = localizedPriceString;
			this.localizedTitle = localizedTitle;
			this.localizedDescription = localizedDescription;
		}

		public string localizedTitle { get; }
		public string localizedDescription { get; }
		public string localizedPriceString { get; }
	}

	public sealed class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.availableToPurchase = availableToPurchase;
		}

		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		public bool availableToPurchase { get; }
		/// <summary>Set by a paid purchase: {"Store":"StandIn","TransactionID":"...","Payload":""}.</summary>
		public string receipt { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
	}

	public sealed class ProductCollection
	{
		readonly Product[] m_all;

		internal ProductCollection(Product[] all)
		{
			m_all = all;
		}

		public Product[] all { get { return m_all; } }

		/// <summary>Null when no product has that ID.</summary>
		public Product WithID(string id)
		{
			return m_all.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public sealed class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; }
	}

	public sealed class ProductCatalogItem
	{
		public string id;
		public ProductType type;
		public string title;
		public string description;
		public string price;
	}

	/// <summary>The products' descriptions, read from the text asset "IAPProductCatalog": {"products":[{"id","type","title","description","price"}]}.</summary>
	public sealed class ProductCatalog
	{
		const string k_catalogPath = "IAPProductCatalog";

		readonly List<ProductCatalogItem> m_products = new List<ProductCatalogItem>();

		public ICollection<ProductCatalogItem> allProducts { get { return m_products; } }

		/// <summary>Empty when the text asset is missing.</summary>
		public static ProductCatalog LoadDefaultCatalog()
		{
			var catalog = new ProductCatalog();
			TextAsset asset = Resources.Load<TextAsset>(k_catalogPath);
			if (asset == null)
			{
				return catalog;
			}
			using (JsonDocument document = JsonDocument.Parse(asset.text))
			{
				if (!document.RootElement.TryGetProperty("products", out JsonElement products) || products.ValueKind != JsonValueKind.Array)
				{
					return catalog;
				}
				foreach (JsonElement entry in products.EnumerateArray())
				{
					var item = new ProductCatalogItem
					{
						id = ReadString(entry, "id"),
						title = ReadString(entry, "title"),
						description = ReadString(entry, "description"),
						price = ReadString(entry, "price")
					};
					ProductType type;
					if (Enum.TryParse(ReadString(entry, "type"), true, out type))
					{
						item.type = type;
					}
					if (!string.IsNullOrEmpty(item.id))
					{
						catalog.m_products.Add(item);
					}
				}
			}
			return catalog;
		}

		static string ReadString(JsonElement entry, string key)
		{
			return entry.TryGetProperty(key, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
		}
	}

	public static class UnityPurchasing
	{
		static bool s_payNext;

		static UnityPurchasing()
		{
			EngineLoop.AddResetHandler(() => s_payNext = false);
		}

		/// <summary>Answers on the next frame: OnInitialized with the builder's products, or OnInitializeFailed(NoProductsAvailable) when it has none.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			ProductDefinition[] definitions = builder.m_products.ToArray();
			EngineLoop.Post(() =>
			{
				if (definitions.Length == 0)
				{
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
					return;
				}
				Dictionary<string, ProductCatalogItem> catalog = new Dictionary<string, ProductCatalogItem>();
				foreach (ProductCatalogItem item in ProductCatalog.LoadDefaultCatalog().allProducts)
				{
					catalog[item.id] = item;
				}
				Product[] products = definitions.Select(d =>
				{
					ProductCatalogItem item;
					catalog.TryGetValue(d.id, out item);
					string title = item != null && !string.IsNullOrEmpty(item.title) ? item.title : d.id;
					string description = item != null && item.description != null ? item.description : "";
					string price = item != null && item.price != null ? item.price : "";
					// Every defined product is marked available here, with title, price and
					// description taken from the catalog asset, where Unity asks the store for
					// both.
					return new Product(d, new ProductMetadata(price, title, description), true);
				}).ToArray();
				listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
			});
		}

		/// <summary>Stand-in only: the next InitiatePurchase pays (ProcessPurchase with a receipt) instead of being declined; used up by that purchase.</summary>
		public static void PayNextPurchase()
		{
			s_payNext = true;
		}

		internal static bool TakePayment()
		{
			bool pay = s_payNext;
			s_payNext = false;
			return pay;
		}
	}

	sealed class ExtensionProvider : IExtensionProvider { }

	sealed class StoreController : IStoreController
	{
		readonly IStoreListener m_listener;
		readonly ProductCollection m_products;

		internal StoreController(IStoreListener listener, ProductCollection products)
		{
			m_listener = listener;
			m_products = products;
		}

		public ProductCollection products { get { return m_products; } }

		/// <summary>Answers on the next frame: declined (PaymentDeclined), or paid when a test called UnityPurchasing.PayNextPurchase.</summary>
		public void InitiatePurchase(string productId)
		{
			Product product = m_products.WithID(productId) ?? new Product(new ProductDefinition(productId, ProductType.Consumable), new ProductMetadata("", productId, ""), false);
			if (!product.availableToPurchase)
			{
				EngineLoop.Post(() => Fail(product, PurchaseFailureReason.ProductUnavailable));
				return;
			}
			EngineLoop.Post(() =>
			{
				if (!UnityPurchasing.TakePayment())
				{
					Fail(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"\"}";
				Debug.Log("Unity IAP: purchase of " + productId + " paid");
				// The returned PurchaseProcessingResult is ignored here; in Unity, Complete
				// finishes the transaction.
				m_listener.ProcessPurchase(new PurchaseEventArgs(product));
			});
		}

		void Fail(Product product, PurchaseFailureReason reason)
		{
			Debug.Log("Unity IAP: purchase of " + product.definition.id + " failed: " + reason);
			m_listener.OnPurchaseFailed(product, reason);
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
	}
}
