/*
 * Scroll-snap banner that deactivates itself after base wiring unless
 * iapManager.NonSubscriptions() is true, and otherwise lets its free-trial button buy the _freeKey
 * subscription under the banner's _id.
 */
using UnityEngine.UI;

public abstract class UIFreeTrialBanner : UIScrollSnapBanner
{
	//Fields
	[UnityEngine.SerializeField]
	protected Button _tryFreeTrialButton;

	[UnityEngine.SerializeField]
	protected GameEnums.PaymentKeys _freeKey;


	//Events
	protected override void Awake()
	{
		base.Awake();

		//Check for NonSubscription
		if (!iapManager.NonSubscriptions())
		{
			gameObject.SetActive(false);
			return;
		}

		//Buttons
		if (_tryFreeTrialButton != null)
		{
			_tryFreeTrialButton.onClick.AddListener(TryFree);
		}
	}


	//Handlers
	//TryFree
	protected virtual void TryFree()
	{
		BuySubscription(_freeKey);
	}
}
