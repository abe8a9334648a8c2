/*
 * Shows the result of a subscription purchase. On the error or success signal it waits one second
 * on the coroutine manager, shows the matching panel and opens itself. Initialize points the
 * canvas at the UI camera and keeps the first initialized banner as the static Instance, preserved
 * across scene loads. It also subscribes this banner to both signals. Both panel buttons close
 * through the back button manager, and closing while the success panel is shown fires
 * OnBuySubscriptionSignal.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Briralix.Polygon2d {
	public class UISubscriptionResultBanner : UIScrollSnapBanner, IDisposable {
		private static UISubscriptionResultBanner _instance = null;

		public static UISubscriptionResultBanner Instance => _instance;

		public const string PrefabName = "UISubscriptionResultBanner";
		
		[SerializeField]
		protected IUITweener _backgroundTweener = null;

		[SerializeField]
		protected GameObject _succcessfulPanel = null;
		[SerializeField]
		protected GameObject _errorPanel = null;
		[SerializeField]
		protected Button _errorButton = null;
		[SerializeField]
		protected Button _successfulButton = null;
		[Inject]
		protected readonly UIBlackoutImage _blur = null;
		[Inject]
		protected readonly UICamera _uiCamera = null;

		protected override void Awake() {
			base.Awake();
			OnOpen += OnOpenBanner;
			OnClose += OnCloseBanner;
			_errorButton.onClick.AddListener(() => {
				_backButtonManager.OnClick(_backObject);
			});
			_successfulButton.onClick.AddListener(() => {
				_backButtonManager.OnClick(_backObject);
			});
		}

		public override void Initialize() {
			base.Initialize();
			GetComponent<Canvas>().worldCamera = _uiCamera.Camera;
			// Only the first initialized banner becomes Instance and survives scene loads; later
			// ones still subscribe to the signals below.
			if (_instance == null) {
				_instance = this;
				DontDestroyOnLoad(gameObject);
			}

			_signalBus.Subscribe<OnBuySubscriptionErrorSignal>(OnBuySubscriptionError);
			_signalBus.Subscribe<OnBuySubscriptionSuccessfulSignal>(OnBuySubscriptionSuccessful);
		}

		protected void OnOpenBanner() {
			_blur.Activate();
			_backgroundTweener.Play(true);
		}

		protected void OnCloseBanner() {
			_backgroundTweener.Play(false);
			_blur.Deactivate();
		}

		private void OnDestroy() {
			// Cleared when the object is destroyed, so a Dispose that comes afterwards skips
			// DisableWindow.
			_disableIfClose = false;
		}

		public virtual void Dispose() {
			if (_disableIfClose) {
				DisableWindow();
			}
		}

		protected virtual void OnBuySubscriptionError() {
			_coroutineManager.StartCoroutine(OnBuySubscriptionErrorCoroutine());
		}

		protected virtual IEnumerator OnBuySubscriptionErrorCoroutine() {
			yield return new WaitForSeconds(1f);
			// Switches to the error panel before OnOpenClick, so the banner opens showing it; the
			// success coroutine below does the reverse.
			_succcessfulPanel.SetActive(false);
			_errorPanel.SetActive(true);
			OnOpenClick();
		}

		protected virtual void OnBuySubscriptionSuccessful() {
			_coroutineManager.StartCoroutine(OnBuySubscriptionSuccessfulCoroutine());
		}
		
		protected virtual IEnumerator OnBuySubscriptionSuccessfulCoroutine() {
			yield return new WaitForSeconds(1f);
			_succcessfulPanel.SetActive(true);
			_errorPanel.SetActive(false);
			OnOpenClick();
		}

		protected override void OnBuySubscription() {
			LocalPushesManager.ClearNotifications();
		}
		

		protected override void OnCloseClick() {
			AudioManager.PlayOneShot(GameEnums.Sounds.Button);
			base.OnCloseClick();
			// Checked after base.OnCloseClick, so the purchase signal fires only when the success
			// panel was the one showing.
			if (_succcessfulPanel.activeSelf) {
				_signalBus.Fire<OnBuySubscriptionSignal>();
			}
		}
	}
}
