/*
 * Base for banners that deactivate themselves at Awake when iapManager.NonSubscriptions() is
 * false; otherwise the optional try button buys the subscription keyed by _freeKey.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briralix.Polygon2d {
	public abstract class UIFreeTrialBanner : UIScrollSnapBanner {
		[SerializeField]
		protected Button _tryFreeTrialButton = null;
		[SerializeField]
		protected GameEnums.PaymentKeys _freeKey = 0;

		protected override void Awake() {
			base.Awake();
			if (!iapManager.NonSubscriptions()) {
				gameObject.SetActive(false);
				return;
			}
			if (_tryFreeTrialButton != null) {
				_tryFreeTrialButton.onClick.AddListener(TryFree);
			}
		}

		protected virtual void TryFree() {
			BuySubscription(_freeKey);
		}
	}
}
