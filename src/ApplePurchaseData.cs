using Newtonsoft.Json;
using UnityEngine;

#if UNITY_IOS
using UnityEngine.Purchasing.Extension;

internal class ApplePurchaseData
{
    public string Store;
    public string TransactionID;
    public string Payload;

    public ApplePurchaseData(string receipt)
    {
        try
        {
            var result = JsonConvert.DeserializeObject<ApplePurchaseData>(receipt);
            Store = result.Store;
            TransactionID = result.TransactionID;
            Payload = result.Payload;
        }
        catch
        {
            Debug.LogWarning("Could not parse receipt: " + receipt);
        }
    }
}
#endif
