// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. Initialize calls back OnInitialized on the next frame with the builder's
// products; their metadata comes from IAPProducts.json in UnityEngine.Resources.Folder ({"<product id>": {"localizedTitle", "localizedDescription",
// "localizedPriceString", "isoCurrencyCode", "localizedPrice"}}) or, for a product not in it, a price computed from the id. A purchase fails on the next
// frame with StoreStandIn.FailureReason, unless a test called StoreStandIn.SucceedNextPurchase(id): then ProcessPurchase gets the product with a
// Google Play style receipt signed with the key GooglePlayTangle.Data() gives the validator.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public interface IStoreConfiguration
	{
	}

	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string key);
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly Dictionary<string, string> _storeIds = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (var store in stores)
			{
				_storeIds[store] = id;
			}
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _storeIds.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ProductDefinition
	{
		public string id { get; }
		public string storeSpecificId { get; }
		public ProductType type { get; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; set; }
		public string localizedTitle { get; set; }
		public string localizedDescription { get; set; }
		public string isoCurrencyCode { get; set; }
		public decimal localizedPrice { get; set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		/// <summary>
		/// Always true here; in Unity IAP it is false for a product the store does not offer.
		/// </summary>
		public bool availableToPurchase => true;
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
		public bool hasReceipt => !string.IsNullOrEmpty(receipt);

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; }

		internal ProductCollection(Product[] products)
		{
			all = products;
		}

		public Product WithStoreSpecificID(string id)
		{
			return all.FirstOrDefault(p => p.definition.storeSpecificId == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public const string StoreName = "GooglePlay";

		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		private class GooglePlayConfiguration : IGooglePlayConfiguration
		{
			public string PublicKey;

			/// <summary>
			/// The key is kept but never read; receipts are signed and checked with
			/// StoreStandIn.GoogleKey instead.
			/// </summary>
			public void SetPublicKey(string key)
			{
				PublicKey = key;
			}
		}

		private readonly GooglePlayConfiguration _googlePlay = new GooglePlayConfiguration();
		internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public T Configure<T>() where T : IStoreConfiguration
		{
			// Unlike Unity IAP, any T other than IGooglePlayConfiguration makes this cast throw
			// InvalidCastException.
			return (T) (object) _googlePlay;
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			var storeId = storeIDs?.FirstOrDefault(p => p.Key == StandardPurchasingModule.StoreName).Value;
			Products.Add(new ProductDefinition(id, storeId ?? id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// OnInitializeFailed is never called here: initialization always succeeds on the next
		/// frame.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var controller = new StoreStandIn(listener, builder.Products);
			EngineLoop.Later(() => listener.OnInitialized(controller, controller));
		}
	}

	public class StoreStandIn : IStoreController, IExtensionProvider
	{
		public const string ProductsFileName = "IAPProducts.json";

		public static PurchaseFailureReason FailureReason = PurchaseFailureReason.UserCancelled;

		internal static readonly byte[] GoogleKey = RandomNumberGenerator.GetBytes(32);
		internal static readonly byte[] AppleKey = RandomNumberGenerator.GetBytes(32);
		private static readonly HashSet<string> _succeedNext = new HashSet<string>();

		private readonly IStoreListener _listener;

		public ProductCollection products { get; }

		internal StoreStandIn(IStoreListener listener, List<ProductDefinition> definitions)
		{
			_listener = listener;
			var path = Path.Combine(Resources.Folder ?? string.Empty, ProductsFileName);
			var known = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, ProductMetadata>>(File.ReadAllText(path)) : new Dictionary<string, ProductMetadata>();
			products = new ProductCollection(definitions.Select(d => new Product(d, known.TryGetValue(d.id, out var m) ? m : Computed(d.id))).ToArray());
		}

		public static void SucceedNextPurchase(string productId)
		{
			_succeedNext.Add(productId);
		}

		public void InitiatePurchase(Product product)
		{
			if (!_succeedNext.Remove(product.definition.id) && !_succeedNext.Remove(product.definition.storeSpecificId))
			{
				EngineLoop.Later(() => _listener.OnPurchaseFailed(product, FailureReason));
				return;
			}
			var token = Guid.NewGuid().ToString("N");
			var json = JsonConvert.SerializeObject(new
			{
				orderId = "GPA." + token.Substring(0, 16),
				packageName = Application.identifier,
				productId = product.definition.storeSpecificId,
				purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				purchaseState = 0,
				purchaseToken = token,
				autoRenewing = product.definition.type == ProductType.Subscription
			});
			var signature = Convert.ToBase64String(HMACSHA256.HashData(GoogleKey, Encoding.UTF8.GetBytes(json)));
			product.transactionID = token;
			product.receipt = JsonConvert.SerializeObject(new { Store = StandardPurchasingModule.StoreName, TransactionID = token, Payload = JsonConvert.SerializeObject(new { json, signature }) });
			// The result of ProcessPurchase is ignored. Unity IAP keeps a purchase answered
			// Pending and delivers it again until it is confirmed.
			EngineLoop.Later(() => _listener.ProcessPurchase(new PurchaseEventArgs(product)));
		}

		private static ProductMetadata Computed(string id)
		{
			// For the id "ab", the characters sum to 97 + 98 = 195, and 195 % 10 + 0.99 gives
			// 5.99, shown as "$5.99".
			var price = id.Sum(c => c) % 10 + 0.99m;
			return new ProductMetadata { localizedPrice = price, isoCurrencyCode = "USD", localizedPriceString = "$" + price.ToString(System.Globalization.CultureInfo.InvariantCulture), localizedTitle = string.Empty, localizedDescription = string.Empty };
		}
	}
}
