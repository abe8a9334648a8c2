// Stand-in for the Branch SDK (global Branch, BranchEvent, BranchCurrencyType): a session starts at once with no link clicked; sent events are kept in Branch.SentEvents.
// The SDK's own enums BranchEventType/BranchCondition/BranchContentSchema live in the game's src, so BranchEvent takes the event type as an Enum.
using System;
using System.Collections.Generic;

public enum BranchCurrencyType
{
	AED, AFN, ALL, AMD, ANG, AOA, ARS, AUD, AWG, AZN, BAM, BBD, BDT, BGN, BHD, BIF, BMD, BND, BOB, BOV, BRL, BSD, BTN, BWP, BYN, BYR, BZD,
	CAD, CDF, CHE, CHF, CHW, CLF, CLP, CNY, COP, COU, CRC, CUC, CUP, CVE, CZK, DJF, DKK, DOP, DZD, EGP, ERN, ETB, EUR, FJD, FKP, GBP, GEL,
	GHS, GIP, GMD, GNF, GTQ, GYD, HKD, HNL, HRK, HTG, HUF, IDR, ILS, INR, IQD, IRR, ISK, JMD, JOD, JPY, KES, KGS, KHR, KMF, KPW, KRW, KWD,
	KYD, KZT, LAK, LBP, LKR, LRD, LSL, LYD, MAD, MDL, MGA, MKD, MMK, MNT, MOP, MRO, MUR, MVR, MWK, MXN, MXV, MYR, MZN, NAD, NGN, NIO, NOK,
	NPR, NZD, OMR, PAB, PEN, PGK, PHP, PKR, PLN, PYG, QAR, RON, RSD, RUB, RWF, SAR, SBD, SCR, SDG, SEK, SGD, SHP, SLL, SOS, SRD, SSP, STD,
	SYP, SZL, THB, TJS, TMT, TND, TOP, TRY, TTD, TWD, TZS, UAH, UGX, USD, USN, UYI, UYU, UZS, VEF, VND, VUV, WST, XAF, XAG, XAU, XBA, XBB,
	XBC, XBD, XCD, XDR, XFU, XOF, XPD, XPF, XPT, XSU, XTS, XUA, XXX, YER, ZAR, ZMW
}

public class BranchEvent
{
	public readonly string Name;
	public readonly Dictionary<string, string> CustomData = new Dictionary<string, string>();
	public float? Revenue;
	public BranchCurrencyType? Currency;

	public BranchEvent(string customEventName)
	{
		Name = customEventName;
	}

	public BranchEvent(Enum standardEvent)
	{
		Name = standardEvent.ToString();
	}

	public void AddCustomData(string key, string value)
	{
		CustomData[key] = value;
	}

	public void SetRevenue(float revenue)
	{
		Revenue = revenue;
	}

	public void SetCurrency(BranchCurrencyType currency)
	{
		Currency = currency;
	}
}

public class Branch
{
	public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);

	public static readonly List<BranchEvent> SentEvents = new List<BranchEvent>();

	public static void initSession(BranchCallbackWithParams callback)
	{
		callback(new Dictionary<string, object> { { "+clicked_branch_link", false } }, null);
	}

	public static void sendEvent(BranchEvent branchEvent)
	{
		SentEvents.Add(branchEvent);
	}
}
