/*
 * Runs a star-rating dialog on a scroll-snap banner: the player picks stars, confirms, and is sent
 * to either a store-review page or a contact page. High ratings lead to the review page, which
 * opens the Android market listing. Low ratings lead to the contact page, which opens Zendesk
 * support. Either path then hides the rate panel and closes the dialog. Each open resets the
 * selection and registers the star callbacks again.
 */
namespace Briralix.Polygon2d
{
    using ModestTree;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class UIRateUsDialog : UIScrollSnapBanner
    {
        [SerializeField] private Button _rateButton;
        [SerializeField] private GameObject _ratePanel;
        [SerializeField] private CanvasGroup _rateCanvas;
        [SerializeField] private GameObject _reviewPanel;
        [SerializeField] private CanvasGroup _reviewCanvas;
        [SerializeField] private Button _reviewButton;
        [SerializeField] private Button _reviewCloseButton;
        /// <summary>
        /// Zero-based star index at or above which the review page is shown; the default 3 means
        /// the fourth star.
        /// </summary>
        [SerializeField] private int _minStartForReview = 3;
        [SerializeField] private GameObject _contactPanel;
        [SerializeField] private CanvasGroup _contactCanvas;
        [SerializeField] private Button _contactButton;
        [SerializeField] private Button _contactCloseButton;
        [SerializeField] private UIRateUsStar[] _stars;
        [SerializeField] private IUITweener _backgroundTeener;

        [Inject] private readonly GameConfig _gameConfig;
        [Inject] private readonly UIBlackoutImage _blur;
        [Inject] private readonly ZendeskManager _zendeskManager;
        /// <summary>
        /// Zero-based index of the chosen star, or -1 when no star is chosen yet.
        /// </summary>
        private int _currentIndex = -1;

        protected override void Awake()
        {
            base.Awake();
            _rateButton.onClick.AddListener(OnRateButtonClick);
            _reviewButton.onClick.AddListener(OnOpenStore);
            _reviewCloseButton.onClick.AddListener(OnCloseRateClick);
            _contactCloseButton.onClick.AddListener(OnCloseRateClick);
            _contactButton.onClick.AddListener(OnContactClick);
            OnOpen += OnOpenBanner;
            OnClose += OnCloseBanner;
        }

        private void OnOpenBanner()
        {
            _blur.Activate();
            if (_backgroundTeener != null)
            {
                _backgroundTeener.Play(true, _coroutineManager);
            }
            // The rate button stays disabled until a star is clicked.
            _rateButton.interactable = false;
            _currentIndex = -1;
            SetWindowStatus(_ratePanel, _rateCanvas, true);
            foreach (var item in _stars)
            {
                item.Initialize(OnStarClick);
            }
        }

        private void OnCloseBanner()
        {
            _blur.Deactivate();
            if (_backgroundTeener != null)
            {
                _backgroundTeener.Play(false, _coroutineManager);
            }
        }

        private void OnStarClick(UIRateUsStar star)
        {
            // Stars up to and including the clicked one light up and the rest go dark; clicking
            // the third star (index 2) lights stars 0 to 2.
            _currentIndex = _stars.IndexOf(star);
            for (int i = 0; i <= _currentIndex; i++)
            {
                _stars[i].Activate();
            }
            for (int i = _currentIndex + 1; i < _stars.Length; i++)
            {
                _stars[i].Deactivate();
            }
            _rateButton.interactable = true;
        }

        private void OnRateButtonClick()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);
            AnalyticsManager.LogRateUs(_currentIndex);
            // With the default threshold of 3, index 3 or higher shows the review page and index 2
            // shows the contact page. Both pages sit on scroll page 2.
            if (_currentIndex >= _minStartForReview)
            {
                SetWindowStatus(_reviewPanel, _reviewCanvas, true);
                SetWindowStatus(_contactPanel, _contactCanvas, false);
                _scrollSnap.ChangePage(2);
            }
            else
            {
                SetWindowStatus(_reviewPanel, _reviewCanvas, false);
                SetWindowStatus(_contactPanel, _contactCanvas, true);
                _scrollSnap.ChangePage(2);
            }
            
        }

        private void OnOpenStore()
        {
            // Opening the store review also saves the AdsDisabled preference as true.
            UserPrefsManager.SetBoolean(GameEnums.UserPrefsKeys.AdsDisabled, true, true);
            InternetManager.OpenURL(string.Format("market://details?id={0}", _gameConfig.AndroidUrlId));
            OnCloseRateClick();
        }

        private void OnContactClick()
        {
            _zendeskManager.ContactUs();
            OnCloseRateClick();
        }

        private void OnCloseRateClick()
        {
            SetWindowStatus(_ratePanel, _rateCanvas, false);
            OnCloseClick();
        }

        /// <summary>
        /// Shows or hides a page fully. Active state, opacity and input blocking change together,
        /// so a hidden page cannot catch taps.
        /// </summary>
        private void SetWindowStatus(GameObject panel, CanvasGroup canvas, bool status)
        {
            panel.SetActive(status);
            canvas.alpha = status ? 1 : 0;
            canvas.blocksRaycasts = status;
        }
    }
}
