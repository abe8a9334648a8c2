/*
 * Paid banner where the player picks one purchase option from selector buttons before buying.
 * Picking moves a selector scroll snap and swaps the active state of the buy buttons, and the buy
 * action reads the picked key when clicked. The default option falls back to the middle of the
 * available buttons when the configured one is missing, and closing is reported to analytics.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Briralix;
using Briralix.Localization;
using Briralix.Polygon2d;

public class UISelectedPaidBanner : UIPaidBanner
{
	[SerializeField]
	protected UIPaidBannerBuyButton _buyButton;
	[SerializeField]
	protected ScrollSnapBase _selectorScrollSnap;
	[SerializeField]
	protected GameEnums.PaymentKeys _defaultItem;

	private GameEnums.PaymentKeys _currentItem;


	protected override void Awake()
	{
		base.Awake();

		//Selectors
		foreach (var item in Buttons)
		{
			// Every selector button reports its key, together with this banner's name, to
			// OnSetCurrentItem.
			item.SetAction(OnSetCurrentItem, name);
		}

		//Default item
		if (Buttons.All(i => i.Key != _defaultItem))
		{
			//because total items
			_defaultItem = Buttons[Buttons.Count / 2].Key;
		}
		// A configured default missing from the buttons is replaced by the middle one, for example
		// index 2 of 5. The current item starts as the default.
		_currentItem = _defaultItem;

		//Close
		CloseButton.onClick.AddListener(LogCloseClick);
	}

	protected virtual void LogCloseClick()
	{
		AnalyticsManager.LogSkipPaidBanner(name);
	}

	public override string ActivateBanner(bool nonSubscriptions, CoroutineManager coroutineManager)
	{
		// Recomputes the default among the buttons still active after the base activation, for
		// example the second of three, and selects it. OnSetCurrentItem does nothing if that item
		// is already current.
		base.ActivateBanner(nonSubscriptions, coroutineManager);

		//Selectors
		var selectors = Buttons.Where(i => i.gameObject.activeSelf).ToList();

		//Default Item
		if (selectors.All(i => i.Key != _defaultItem))
		{
			//because total items
			_defaultItem = selectors[selectors.Count / 2].Key;
		}

		//Set items
		OnSetCurrentItem(_defaultItem, name);

		return name;
	}

	public override void SetBuyAction(Action<GameEnums.PaymentKeys, string> callback)
	{
		// The lambda reads _currentItem when the button is clicked, so the purchase uses whichever
		// item is selected at that time.
		_buyButton.SetAction(() => callback(_currentItem, name));

		SetDescriptionText();
	}


	public override void InitializeStoreDataBanner(GameConfig gameConfig, RuntimeGameConfig runtimeGameConfig, LocalizationManager localizationManager, IAPManager iapManager, bool active)
	{
		base.InitializeStoreDataBanner(gameConfig, runtimeGameConfig, localizationManager, iapManager, active);

		_buyButton.SetStatus(active);
	}

	protected virtual void OnSetCurrentItem(GameEnums.PaymentKeys key, string bannerName)
	{
		if (_currentItem != key)
		{
			//Selector
			var selectors = Buttons.Where(i => i.gameObject.activeSelf).ToList();
			// Selector pages run in reverse order of the active buttons: with three active, the
			// first button maps to page 2 and the last to page 0.
			_selectorScrollSnap.ChangePage(selectors.Count - selectors.IndexOf(Buttons.First(i => i.Key == key)) - 1);

			//Buy buttons
			foreach (var item in Buttons)
			{
				// Only the newly chosen and the previously chosen buttons change state. Each
				// button with either key must be a UISelectedBannerPaidBuyButton for the casts.
				if (item.Key == key)
				{
					((UISelectedBannerPaidBuyButton)item).SetActive(true, _coroutineManager);
				}
				else if (item.Key == _currentItem)
				{
					((UISelectedBannerPaidBuyButton)item).SetActive(false, _coroutineManager);
				}
			}
			_currentItem = key;
		}
	}
}
