/*
 * Base for subscription banners: it wires open and close buttons, hides the banner once the player
 * holds a subscription, and keeps a back-button action, an analytics event and a
 * ScrollBannerViewSignal in step with each open and close. Subclasses supply OpenBanner and
 * CloseBanner and raise OnOpen and OnClose when their view actually opens or closes. The handlers
 * added in Awake run first, because subclasses append theirs after calling base.Awake. Zenject
 * calls Initialize, which subscribes to purchase and IAP-initialization signals, and a purchase
 * re-runs CheckSubscription.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Briralix;
using Briralix.Polygon2d;

public abstract class UIBannerManager : MonoBehaviour, IInitializable
{
	[SerializeField]
	protected Button _openButton;
	[SerializeField]
	protected Button _closeButton;
	[SerializeField]
	protected string _id;
	//You need to implement Analytics place to make correct events
	[SerializeField]
	protected GameEnums.BannerPlacements _placement;
	[SerializeField]
	protected bool _sendOpenCloseSignal = true;

	[Inject]
	protected readonly BackButtonManager _backButtonManager;
	[Inject]
	protected readonly SignalBus _signalBus;

	[Inject]
	private IAPManager _iapManager;

	//Fields
	protected readonly object _backObject = new object();
	private bool _manualClose;

	private bool _initialized;

	protected Action OnOpen;
	protected Action OnClose;


	protected virtual IAPManager iapManager
	{
		get
		{
			// Falls back to IAPManager.Instance when injection left the field null, and caches it
			// for later calls.
			return _iapManager ?? (_iapManager = IAPManager.Instance);
		}
	}


	protected virtual void Awake()
	{
		// When the object is already inactive, no buttons or OnOpen/OnClose handlers are wired
		// here, though derived Awake code still runs after this returns. CheckSubscription runs
		// before the handlers below are attached, so a close it triggers does not reach them.
		if (!gameObject.activeSelf)
		{
			return;
		}

		//Subscriptions
		CheckSubscription();

		//Open & Close
		if (_openButton != null)
		{
			_openButton.onClick.AddListener(() =>
			{
				AudioManager.PlayOneShot(GameEnums.Sounds.Button);
				OnOpenClick();
			});
		}
		if (_closeButton != null)
		{
			_closeButton.onClick.AddListener(() =>
			{
				AudioManager.PlayOneShot(GameEnums.Sounds.Button);

				// Routing the close through the back button manager makes the button act like a
				// back press on this banner's entry. OnCloseClick runs directly only when there is
				// no manager.
				if (_backButtonManager != null)
				{
					_backButtonManager.OnClick(_backObject);
				}
				else
				{
					OnCloseClick();
				}
			});
		}

		//Events
		OnOpen += () =>
		{
			// OnCloseClick sets _manualClose and every open resets it, so the close handler below
			// removes the back action only for closes that did not come through OnCloseClick.
			_manualClose = false;

			if (!string.IsNullOrEmpty(_id))
			{
				AnalyticsManager.LogSubscrOpened(_id, _placement.ToString());
			}

			_backButtonManager.AddAction(OnCloseClick, _backObject);

			//Can Send signal
			if (_sendOpenCloseSignal)
			{
				_signalBus.Fire(new ScrollBannerViewSignal(true));
			}
		};
		OnClose += () =>
		{
			if (!_manualClose)
			{
				_backButtonManager.RemoveAction(_backObject);
			}

			//Can Send signal
			if (_sendOpenCloseSignal)
			{
				_signalBus.Fire(new ScrollBannerViewSignal(false));
			}
		};

		//IAP Initialize
		if (!_initialized)
		{
			// Starts as not initialized until an IAPInitializeSignal reports completion.
			OnIAPInitialize(false);
		}
	}

	protected virtual void CheckSubscription()
	{
		SetSubscription(iapManager.HasSubscription());
	}

	public virtual void Initialize()
	{
		//Subscriptions
		_signalBus.Subscribe<OnBuySubscriptionSignal>(OnBuySubscription);

		//IAP Initialize
		_signalBus.Subscribe<IAPInitializeSignal>(OnIAPInitialize);
	}

	protected virtual void OnIAPInitialize(IAPInitializeSignal signal)
	{
		OnIAPInitialize(signal.IsComplete);
	}

	protected virtual void OnIAPInitialize(bool status)
	{
		_initialized = status;
		DebugManager.Log("OnIAPInitialize: -> " + name + ": " + status);
	}


	//Set
	protected virtual void SetSubscription(bool status)
	{
		// A subscribed player gets the banner hidden and the close handlers run; without a
		// subscription it is shown again.
		if (status)
		{
			gameObject.SetActive(false);

			//Close without blackout
			OnClose.SafeInvoke();

			//Final Close
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
		}
	}

	//Click
	protected virtual void OnOpenClick()
	{
		OpenBanner();
	}

	protected virtual void OnCloseClick()
	{
		_manualClose = true;

		CloseBanner();
	}

	//Banners
	public abstract void OpenBanner();
	public abstract void CloseBanner();


	//Subscriptions
	protected virtual void BuySubscription(GameEnums.PaymentKeys key)
	{
		// Uses the banner's _id as the purchase source; the overload below takes it explicitly.
		if (iapManager == null) return;
		AudioManager.PlayOneShot(GameEnums.Sounds.Button);

		iapManager.BuySubscription(key, _id);
	}

	protected virtual void BuySubscription(GameEnums.PaymentKeys key, string id)
	{
		if (iapManager == null) return;
		AudioManager.PlayOneShot(GameEnums.Sounds.Button);

		iapManager.BuySubscription(key, id);
	}

	protected virtual void OnBuySubscription()
	{
		CheckSubscription();
	}
}
