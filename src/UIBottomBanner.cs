/*
 * Bottom subscription banner driven by a vertical paginator: moving to _openedPage raises OnOpen
 * and leaving it raises OnClose, which add or remove a back action and toggle the blur. A list of
 * SubscriptionItem entries shows store titles and prices, falling back to game config when the
 * store has no data, and lets the player pick one, which the buy button then purchases. Picking an
 * item highlights it, plays the gift tweeners for the first item and animates a selector value
 * toward the item's position. IAP initialization refreshes the texts and then selects a default
 * item a frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine;
using Zenject;
using Briralix;
using Briralix.Localization;
using Briralix.Polygon2d;

public class UIBottomBanner : UIBannerManager
{
	//Fields
	[SerializeField]
	protected VerticalScrollRectPaginator _paginator;
	[SerializeField]
	protected int _closedPage = 1;
	[SerializeField]
	protected int _openedPage;
	[SerializeField]
	protected Button _buyButton;
	[SerializeField]
	protected GameObject _rectInGroup;
	[SerializeField]
	protected List<SubscriptionItem> _items;
	[SerializeField]
	protected float _selectorTweenerSpeed;

	//BLur
	[SerializeField]
	protected UIBlackoutImage _blur;

	//Gift
	[SerializeField]
	protected IUITweener _giftMaskTweener;
	[SerializeField]
	protected IUITweener[] _giftTweeners;

	[System.Serializable]
	public class SubscriptionItem
	{
		[SerializeField]
		internal GameEnums.PaymentKeys _key;
		[SerializeField]
		internal Button _button;
		[SerializeField]
		internal Text _titleText;
		[SerializeField]
		internal Text _priceText;

		[SerializeField]
		private IUITweener[] _colorTweeners;


		internal void SetStatus(bool status)
		{
			// Colour tweeners play only while the item's button is active in the hierarchy, so
			// hidden items keep their current look.
			if (_button.gameObject.activeInHierarchy)
			{
				foreach (var item in _colorTweeners)
				{
					item.Play(status, null, null);
				}
			}
		}
	}
	
	//CoroutineManager
	[Inject]
	private readonly RuntimeGameConfig _runtimeGameConfig;
	[Inject]
	private readonly GameConfig _gameConfig;
	[Inject]
	private readonly LocalizationManager _localizationManager;
	[Inject]
	private readonly CoroutineManager _coroutineManager;

	//Selector
	protected SubscriptionItem _currentItem;
	protected Coroutine _currentSelectorCoroutine;
	protected float _currentSelectorValue;


	protected override void Awake()
	{
		base.Awake();

		OnOpen += OnOpenBanner;
		OnClose += OnCloseBanner;

		_buyButton.onClick.AddListener(OnBuyButtonClick);

		_paginator.onPageChange += (page, previousPage) =>
		{
			// Opening needs the banner active in the hierarchy. A close fires only when the page
			// being left was the open page, so moves between other pages raise nothing.
			if (page == _openedPage && gameObject.activeInHierarchy)
			{
				OnOpen();
			}
			else if (previousPage == _openedPage)
			{
				OnClose();
			}
		};

		//Selector
		foreach (var item in _items)
		{
			// The lambda captures the loop item, so every button selects its own entry.
			item._button.onClick.AddListener(() =>
			{
				AudioManager.PlayOneShot(GameEnums.Sounds.Switcher);

				OnSelectItem(item);
			});
		}
	}


	//Banners
	public override void OpenBanner()
	{
		_paginator.ChangePage(_openedPage);
	}

	public override void CloseBanner()
	{
		_paginator.ChangePage(_closedPage);
	}


	//Subscriptions
	protected virtual void OnBuyButtonClick()
	{
		// Nothing is bought until an item has been selected.
		if (_currentItem != null)
		{
			BuySubscription(_currentItem._key, _id);
		}
	}


	//e.g. setting of the values
	protected virtual void OnIAPInitialize(IAPInitializeSignal signal)
	{
		OnIAPInitialize(signal.IsComplete);
	}

	/// <summary>
	/// Declared virtual rather than override, so this hides the base handlers. The base Awake and
	/// the base subscription still call the base versions, while Initialize here adds a second
	/// subscription that reaches this one and fills in the texts.
	/// </summary>
	protected virtual void OnIAPInitialize(bool active)
	{
		foreach (var item in _items)
		{
			ProductMetadata info = iapManager.GetProductInfo(item._key);

			// Store data is used only when initialization succeeded and the product is known;
			// otherwise the texts come from the runtime paid-item config.
			if (active && info != null)
			{
				var withoutPeriod = info.localizedTitle;
				if (!string.IsNullOrEmpty(withoutPeriod))
				{
					// Cuts the title at the first " (", so for example "Gold (1 month)" becomes
					// "Gold".
					if (withoutPeriod.Contains(" ("))
					{
						withoutPeriod = withoutPeriod.Remove(withoutPeriod.IndexOf(" (", StringComparison.Ordinal));
					}
				}

				item._titleText.text = withoutPeriod;
				item._priceText.text = info.localizedPriceString;
			}
			else
			{
				//Get config
				string productInfo = string.Empty;
				// Maps the payment key to a paid-item id. A missing key leaves the texts
				// unchanged.
				_gameConfig.Payments.TryGetValue(item._key, out productInfo);
				if (!string.IsNullOrEmpty(productInfo))
				{
					var config = _runtimeGameConfig.PaidItems.GetItem(productInfo);
					if (config != null)
					{
						item._priceText.text = config.Price;

						if (config.Localization != null)
						{
							item._titleText.text = _localizationManager.GetValue(config.Localization);
						}
					}
				}
			}
		}

		//Wait
		_coroutineManager.StartCoroutine(Start());
	}

	/// <summary>
	/// This is also Unity's start coroutine for this component, so it runs at startup and after
	/// each IAP initialization. A repeat is skipped only when the same item is still current. With
	/// two or more items the second one is selected; otherwise the first is.
	/// </summary>
	protected virtual IEnumerator Start()
	{
		//Because need buttons enable to find containers
		yield return null;
		//Default Selector
		if (_items.Count > 1)
		{
			OnSelectItem(_items[1]);
		}
		else
		{
			OnSelectItem(_items[0]);
		}
	}

	public override void Initialize()
	{
		base.Initialize();

		//IAP Initialize
		_signalBus.Subscribe<IAPInitializeSignal>(OnIAPInitialize);
	}

	//Subscriptions
	protected override void SetSubscription(bool status)
	{
		base.SetSubscription(status);

		// _rectInGroup is hidden for subscribers and shown otherwise, and the blur is dropped only
		// when the player is subscribed.
		_rectInGroup.SetActive(!status);

		if (status)
		{
			_blur.Deactivate();
		}
	}

	//Banner Events
	protected void OnOpenBanner()
	{
		// The back action under this banner's key moves the paginator back instead of calling
		// OnCloseClick.
		_backButtonManager.AddAction(() => _paginator.BackPoint(), _backObject);

		_blur.ActivateOnlyRaw();
	}

	protected void OnCloseBanner()
	{
		_backButtonManager.RemoveAction(_backObject);

		//Need true for check how much banners on the scene
		_blur.DeactivateOnlyRaw(false);
	}

	//Selector
	protected virtual void OnSelectItem(SubscriptionItem item)
	{
		// Reselecting the current item does nothing.
		if (item == _currentItem) return;

		//Last item
		if (_currentItem != null)
		{
			_currentItem.SetStatus(false);
		}

		// When no item was current, IndexOf(null) gives -1, so the mask plays only if the new item
		// is the first. The mask plays forward whenever the first item is entered or left, while
		// each gift tweener plays forward only when the first item is the one selected.
		if (_items.IndexOf(item) == 0 || _items.IndexOf(_currentItem) == 0)
		{
			_giftMaskTweener.Play(true, _coroutineManager);
		}

		foreach (var en in _giftTweeners)
		{
			en.Play(_items.IndexOf(item) == 0, _coroutineManager);
		}

		//New item
		_currentItem = item;
		_currentItem.SetStatus(true);

		//Slider
		if (_currentSelectorCoroutine != null)
		{
			// A running slide is stopped before the new one starts, so only one coroutine moves
			// _currentSelectorValue. The target is the item's position from 0 to 1; for example,
			// index 1 of 3 items gives 1 / 2 = 0.5.
			_coroutineManager.StopCoroutine(_currentSelectorCoroutine);
		}
		//animation
		_currentSelectorCoroutine = _coroutineManager.StartCoroutine(SetSelectorValue(1f * _items.IndexOf(item) / (_items.Count - 1)));
	}

	protected virtual IEnumerator SetSelectorValue(float finishValue)
	{
		//left or right
		bool right = _currentSelectorValue < finishValue;

		// Steps by deltaTime times speed each frame until the value passes the target, so it ends
		// slightly beyond finishValue rather than on it. A value already equal to the target takes
		// one step down before the loop stops.
		while (right ? _currentSelectorValue <= finishValue : _currentSelectorValue >= finishValue)
		{
			if (right)
			{
				_currentSelectorValue += Time.deltaTime * _selectorTweenerSpeed;
			}
			else
			{
				_currentSelectorValue -= Time.deltaTime * _selectorTweenerSpeed;
			}
			yield return null;
		}

		_currentSelectorCoroutine = null;
	}
}
