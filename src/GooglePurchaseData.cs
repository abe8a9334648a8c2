using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A Google Play receipt as the store hands it over: its Payload holds the purchase JSON as a
/// string under "json".
/// </summary>
internal class GooglePurchaseData
{
    public GooglePurchaseJson json = new GooglePurchaseJson();

    public class GooglePurchaseJson
    {
        public string productId;
        public long purchaseTime;
    }

    public GooglePurchaseData(string receipt)
    {
        try
        {
            var payload = JObject.Parse((string)JObject.Parse(receipt)["Payload"]);
            json = JsonConvert.DeserializeObject<GooglePurchaseJson>((string)payload["json"]);
        }
        catch
        {
            Debug.LogWarning("Could not parse receipt: " + receipt);
        }
    }
}
