// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): Validate accepts only a Google Play style receipt whose signature
// matches the key the validator was given (GooglePlayTangle.Data(): the key the store stand-in signs test-made purchases with) and whose package is
// the app's; anything else throws IAPSecurityException.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		string transactionID { get; }
		DateTime purchaseDate { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string productID { get; internal set; }
		public string transactionID { get; internal set; }
		public DateTime purchaseDate { get; internal set; }
	}

	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return (byte[]) StoreStandIn.GoogleKey.Clone();
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return (byte[]) StoreStandIn.AppleKey.Clone();
		}
	}

	public class CrossPlatformValidator
	{
		private readonly byte[] _googlePublicKey;
		private readonly string _appBundleId;

		/// <summary>
		/// The Apple root certificate is ignored.
		/// </summary>
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			_googlePublicKey = googlePublicKey;
			_appBundleId = appBundleId;
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			JObject purchase;
			try
			{
				var payload = JObject.Parse((string) JObject.Parse(unityIAPReceipt)["Payload"]);
				var json = (string) payload["json"];
				// Unity IAP checks an RSA signature with the Google public key. This stub instead
				// compares the receipt's signature with an HMAC-SHA256 of the purchase JSON, keyed
				// with the bytes it was given.
				var signature = Convert.ToBase64String(HMACSHA256.HashData(_googlePublicKey, Encoding.UTF8.GetBytes(json)));
				if (signature != (string) payload["signature"])
				{
					throw new IAPSecurityException("Invalid signature");
				}
				purchase = JObject.Parse(json);
			}
			catch (Exception e) when (!(e is IAPSecurityException))
			{
				throw new IAPSecurityException("Invalid receipt: " + e.Message);
			}
			if ((string) purchase["packageName"] != _appBundleId)
			{
				throw new IAPSecurityException("Receipt is for another app");
			}
			return new IPurchaseReceipt[]
			{
				new GooglePlayReceipt
				{
					productID = (string) purchase["productId"],
					transactionID = (string) purchase["orderId"],
					purchaseDate = DateTimeOffset.FromUnixTimeMilliseconds((long) purchase["purchaseTime"]).UtcDateTime
				}
			};
		}
	}
}
