/*
 * Sizes and shows or hides an advertising banner placeholder. Awake subscribes to two SignalBus
 * signals and hides the object at once when AdsManager reports no banner view; a later
 * subscription purchase repeats that check when _disableIfBuing is set. Start waits to the end of
 * the first frame and then, if the object is still active, writes a computed height into the
 * LayoutElement, or into the RectTransform when there is no LayoutElement. The paid-banner signal
 * only toggles the background image.
 */
using Briralix;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIAdsBanner : MonoBehaviour
{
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

    [SerializeField]
    private bool _disableIfBuing = true;

    private void Awake()
    {
        _signalBus.Subscribe<OnBuySubscriptionSignal>(OnBuySubscription);
        _signalBus.Subscribe<AdsBannerViewSignal>(OnPaidBannerView);

        // Runs in Awake so that an ad-free state already known at load hides the banner before its
        // first frame.
        CheckSubscription();
    }

    private IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();

        // A subscription signal during the first frame can have deactivated the object, and the
        // size is then left unchanged.
        if (gameObject.activeSelf)
        {
            float height = CalculateBannerHeight();

            // The LayoutElement wins when both are assigned. Min and preferred heights are set
            // equal so a layout group can't shrink the slot below that height.
            if (_layoutElement != null)
            {
                _layoutElement.preferredHeight = height;
                _layoutElement.minHeight = height;
            }
            else if (_rectTransform != null)
            {
                _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, height);
            }
        }
    }

    private void CheckSubscription()
    {
        // This only hides the banner; nothing here reactivates it if HasBannerView later becomes
        // true.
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
        // The background counts as covered only when the signal has both Show and Really set.
        OnPaidBannerView(signal.Show && signal.Really);
    }

    private void OnPaidBannerView(bool show)
    {
        if (_hideImageIfPaidBannerView && _backgroundImage != null)
        {
            // The image is hidden while a paid banner shows and comes back when it doesn't.
            _backgroundImage.enabled = !show;
        }
    }

    /*
     * На основании того, что графическая документация проработана 
     * для iPhone 5 по сути под соответсвующее разрешение.
     * Для других же девайсов требуется более высчитанный коэффициет
    */
    private float CalculateBannerHeight()
    {
        float height = 0f;

        if (DisplayInfo.IsTablet)
        {
            height = 93f; //High Quality
        }
        else
        {
            height = 53F; //Normal Quality
        }

        float density = DisplayInfo.Density;
        // Needs a CanvasScaler on this object or on a parent, because GetComponentInParent also
        // searches this object.
        CanvasScaler canvasScaler = GetComponentInParent<CanvasScaler>();

        // The base height is multiplied by density and by canvas size over screen size along the
        // scaler's axis, width for Expand and height otherwise. For example, a phone with density
        // 2 in Expand mode, with a 540-wide canvas on a 1080-pixel screen, gives 53 * 2 * 0.5 =
        // 53.
        height = height * density *
            (canvasScaler.screenMatchMode == CanvasScaler.ScreenMatchMode.Expand ?
                canvasScaler.GetComponent<RectTransform>().rect.width / Screen.width :
                canvasScaler.GetComponent<RectTransform>().rect.height / Screen.height);

        return height;
    }
}
