/*
 * Keeps an ad banner placeholder in step with ad state. Awake subscribes to the purchase and
 * banner-view signals, then hides the object if the ads manager reports no banner view. After a
 * purchase the same check runs again, but only when _disableIfBuing is set. At the end of the
 * first frame, a placeholder that is still active gets a density-scaled height in canvas units.
 * That height goes to the LayoutElement if one is assigned, otherwise to the RectTransform.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
	public class UIAdsBanner : MonoBehaviour
	{
		[SerializeField]
		private bool _disableIfBuing = true;

		[SerializeField]
		private LayoutElement _layoutElement;

		[SerializeField]
		private RectTransform _rectTransform;

		[SerializeField]
		private Image _backgroundImage;

		[SerializeField]
		private bool _hideImageIfPaidBannerView;

		[Inject]
		private readonly AdsManager _adsManager;

		[Inject]
		private readonly SignalBus _signalBus;

		private void Awake()
		{
			_signalBus.Subscribe<OnBuySubscriptionSignal>(OnBuySubscription);
			_signalBus.Subscribe<AdsBannerViewSignal>(OnPaidBannerView);

			CheckSubscription();
		}

		private IEnumerator Start()
		{
			// Measures at frame end, after the parent canvas scaler's rect has been laid out.
			yield return new WaitForEndOfFrame();

			if (gameObject.activeSelf)
			{
				var height = CalculateBannerHeight();

				if (_layoutElement != null)
				{
					_layoutElement.preferredHeight = height;
					_layoutElement.minHeight = height;
				}
				else if(_rectTransform != null)
				{
					_rectTransform.sizeDelta = new Vector2
					(
						_rectTransform.sizeDelta.x,
						height
					);
				}
			}
		}

		private void CheckSubscription()
		{
			if (!_adsManager.HasBannerView)
			{
				gameObject.SetActive(false);
			}
		}

		private void OnBuySubscription()
		{
			if (_disableIfBuing)
			{
				CheckSubscription();
			}
		}

		private void OnPaidBannerView(AdsBannerViewSignal signal)
		{
			// The background stays visible only when both Show and Really are true.
			OnPaidBannerView(signal.Show && signal.Really);
		}
		
		private void OnPaidBannerView(bool show)
		{
			if (_hideImageIfPaidBannerView && _backgroundImage != null)
			{
				_backgroundImage.enabled = show;
			}
		}

		private float CalculateBannerHeight()
		{
			var height = 0f;

			if (DisplayInfo.IsTablet)
			{
				height = 93;
			}
			else
			{
				height = 53;
			}

			var virtualPixel = DisplayInfo.Density;

			var uiScaler = GetComponentInParent<CanvasScaler>();

			// Converts density-scaled points to canvas units, using the width ratio in Expand mode
			// and the height ratio in every other mode. Example: phone, density 2, a canvas 1080
			// wide on a 2160-pixel-wide screen gives 53 × 2 × 0.5 = 53.
			height *= virtualPixel * (uiScaler.screenMatchMode == CanvasScaler.ScreenMatchMode.Expand
				? uiScaler.GetComponent<RectTransform>().rect.width / Screen.width
				: uiScaler.GetComponent<RectTransform>().rect.height / Screen.height);

			return height;
		}
	}
}
