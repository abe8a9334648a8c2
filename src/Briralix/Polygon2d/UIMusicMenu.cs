/*
 * Runs the music menu and its "new track unlocked" popup, both laid out as ScrollSnapBase pages.
 * Zenject calls Initialize, which builds one UIMusicItem row per configured music, shows the
 * new-unlock badge and subscribes to signals. Open and Close move the main snap between page 1
 * (shown), page 0 (hidden) and page 2 (purchase banner); the popup uses page 0 as shown and page 1
 * as hidden. _hasClose records whether a window is up. Each opened window registers a back action
 * with BackButtonManager under its own token object, and the close buttons trigger it by passing
 * that token. With _disableIfClose, windows are also hidden while closed, through their
 * CanvasGroup or by deactivation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using static MusicsModel;
using Zenject;
using UnityEngine.UI.Extensions;
using Briralix.Localization;
using System;

namespace Briralix.Polygon2d
{
    public class UIMusicMenu : MonoBehaviour, IInitializable
    {
        [SerializeField]
        private ScrollSnapBase _scrollSnap;
        [SerializeField]
        private ScrollRect _scrollRect;
        [SerializeField]
        private Button _closeButton;
        [SerializeField]
        private Button _openAllButton;
        [SerializeField]
        private UIMusicItem _baseItem;
        [SerializeField]
        private Text _descriptionText;
        [SerializeField]
        private CanvasGroup _musicCanvasGroup;
        [SerializeField]
        private CanvasGroup _musicUnlockCanvasGroup;

        [Header("Unlocked")]
        [SerializeField]
        private ScrollSnapBase _scrollSnapUnlocked;
        [SerializeField]
        private RawImage _unlockedImage;
        [SerializeField]
        private Text _unlockedNameText;
        [SerializeField]
        private Button _unlockedOkButton;
        [SerializeField]
        private Button _unlockedCloseButton;
        [SerializeField]
        private UICanvasAlphaTween[] _buttonTweeners;
        [SerializeField]
        private Text _unlockedCountText;

        [SerializeField]
        private bool _disableIfClose = true;

        [Inject]
        private CoroutineManager _coroutineManager;
        [Inject]
        private readonly RuntimeGameConfig _runtimeGameConfig;
        [Inject]
        private readonly UIBlackoutImage _blur;
        [Inject]
        private readonly LocalizationManager _localizationManager;
        [Inject]
        private readonly UIPaidBannerManager _banner;
        [Inject]
        private readonly IAPManager _iapManager;
        [Inject]
        private readonly AdsManager _adsManager;
        [Inject]
        private readonly BackButtonManager _backButtonManager;
        [Inject]
        private readonly SignalBus _signalBus;

        /// <summary>
        /// Maps each configured MusicModel to its row so that signals can update the row's status.
        /// </summary>
        private readonly Dictionary<MusicModel, UIMusicItem> _musicItems = new Dictionary<MusicModel, UIMusicItem>();

        /// <summary>
        /// These serve as keys: AddAction registers a close action under one, and the matching
        /// buttons pass the same object to OnClick.
        /// </summary>
        private readonly object _backObject = new object();
        private readonly object _backUnlockedObject = new object();

        /// <summary>
        /// Held from UnlockMusicSignal until the popup is dismissed, then invoked in
        /// OnOkClickUnlocked and cleared.
        /// </summary>
        private Action _unlockCallback;

        private bool _hasClose;
        public bool HasClose => _hasClose;

        private bool _canShowBanner = true;

        void Awake()
        {
            _closeButton.onClick.AddListener(() =>
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                _backButtonManager.OnClick(_backObject);
            });
            _unlockedOkButton.onClick.AddListener(() =>
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                _backButtonManager.OnClick(_backUnlockedObject);
            });
            _unlockedCloseButton.onClick.AddListener(() =>
            {
                AudioManager.PlayOneShot(GameEnums.Sounds.Button);
                _backButtonManager.OnClick(_backUnlockedObject);
            });
            _openAllButton.onClick.AddListener(OpenAll);

            _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEndEvent);
        }

        private IEnumerator Start()
        {
            if (_disableIfClose)
            {
                yield return null;
                DisableWindow(_scrollSnap, _musicCanvasGroup);
                DisableWindow(_scrollSnapUnlocked, _musicUnlockCanvasGroup);
            }
        }

        public void Initialize()
        {
            if (_runtimeGameConfig.Musics.Items != null && _runtimeGameConfig.Musics.Items.Count > 0)
            {
                Initialize(_runtimeGameConfig.Musics.Items);
                CheckNewUnlockedMusics();
            }

            // This runs even with no items; All over an empty dictionary is true, so the
            // unlock-all button and the description are then hidden.
            CheckSubscription();

            _signalBus.Subscribe<UnlockMusicSignal>(UnlockMusicSignal);
            _signalBus.Subscribe<PlayViewerTweenSignal>(OnPlayViewerTween);
            _signalBus.Subscribe<OnBuySubscriptionSuccessfulSignal>(OnBuySubscription);
            _signalBus.Subscribe<OnSharingZoominSignal>(OnSharingZoomin);
            _signalBus.Subscribe<OnSharingZoomoutSignal>(OnSharingZoomout);
        }

        /// <summary>
        /// A CanvasGroup takes precedence: with one, the window is shown through alpha and raycasts
        /// while its GameObject stays active. Only without one is the component's GameObject
        /// activated. this != null uses Unity's check for a destroyed component.
        /// </summary>
        protected virtual void EnableWindow(Component go, CanvasGroup canvasGroup)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
            }
            else if (this != null && go != null)
            {
                go.gameObject.SetActive(true);
            }
        }
        protected virtual void DisableWindow(Component go, CanvasGroup canvasGroup)
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
            }
            else if (this != null && go != null)
            {
                go.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides the unlock-all button's parent and the description when a subscription is active
        /// or no row is Locked. Nothing here ever shows them again.
        /// </summary>
        private void CheckSubscription()
        {
            if (_iapManager.HasSubscription())
            {
                _openAllButton.transform.parent.gameObject.SetActive(false);
                _descriptionText.gameObject.SetActive(false);
            }
            else if (_musicItems.All(m => m.Value.CurrentStatus != UIMusicItem.Status.Locked))
            {
                _openAllButton.transform.parent.gameObject.SetActive(false);
                _descriptionText.gameObject.SetActive(false);
            }
        }

        private void CheckNewUnlockedMusics()
        {
            // NewUnlockedMusics is static and shared by all instances. The badge is only shown
            // here; OpenCoroutine and OnBuySubscription hide it.
            if (RuntimeGameConfig.NewUnlockedMusics > 0)
            {
                _unlockedCountText.text = RuntimeGameConfig.NewUnlockedMusics.ToString();
                _unlockedCountText.transform.parent.gameObject.SetActive(true);
            }
        }

        private void UnlockMusicSignal(UnlockMusicSignal signal)
        {
            if (_runtimeGameConfig.Musics.Items != null)
            {
                // Candidates are configured musics whose key is not yet in UnlockedMusics; one is
                // picked uniformly, so with 3 candidates Range(0, 3) yields 0, 1 or 2.
                var items = _runtimeGameConfig.Musics.Items.Where(m => !_runtimeGameConfig.UnlockedMusics.ContainsKey(m.Key)).ToList();
                if (items.Any())
                {
                    var index = UnityEngine.Random.Range(0, items.Count);
                    var item = items.ElementAt(index);
                    // Only a track with a built row is unlocked. The unlock is saved at once, the
                    // caller's callback is deferred until the popup closes, and the method returns
                    // early; every other path calls the callback immediately.
                    if (_musicItems.ContainsKey(item.Value))
                    {
                        _musicItems[item.Value].SetStatus(UIMusicItem.Status.Unlocked);
                        _runtimeGameConfig.UnlockedMusics.Add(item.Key, DateTime.UtcNow);
                        _runtimeGameConfig.SaveUserData(true);

                        _unlockCallback = signal.Callback;
                        OpenUnlockedPage(item.Value);
                        RuntimeGameConfig.NewUnlockedMusics++;
                        CheckNewUnlockedMusics();
                        AnalyticsManager.LogUnlockMusic(item.Key);
                        return;
                    }
                }
            }
            signal.Callback();
        }

        private void OnPlayViewerTween(PlayViewerTweenSignal signal)
        {
            // Acts only outside the tutorial and on a full tween. If the remembered MusicItemKey
            // names a track whose row is Unlocked, that row is set to Plaing and the button
            // tweeners play. Otherwise the key is cleared.
            if (!TutorialManager.Activate)
            {
                if (signal.Full)
                {
                    if (!string.IsNullOrEmpty(RuntimeGameConfig.MusicItemKey))
                    {
                        // When nothing matches, FirstOrDefault on a dictionary yields a pair with
                        // a null Value, which the next check catches.
                        var music = _runtimeGameConfig.Musics.Items.FirstOrDefault(m => m.Key == RuntimeGameConfig.MusicItemKey);
                        if (music.Value != null && _musicItems.ContainsKey(music.Value))
                        {
                            if (_musicItems[music.Value].CurrentStatus == UIMusicItem.Status.Unlocked)
                            {
                                _musicItems[music.Value].SetStatus(UIMusicItem.Status.Plaing);

                                foreach (var item in _buttonTweeners)
                                {
                                    item.Play(true, _coroutineManager);
                                }
                                return;
                            }
                        }
                    }
                    RuntimeGameConfig.MusicItemKey = string.Empty;
                }
            }
        }

        void OpenUnlockedPage(MusicModel musicItem)
        {
            _coroutineManager.StartCoroutine(OpenUnlockedPageCoroutine(musicItem));
        }

        IEnumerator OpenUnlockedPageCoroutine(MusicModel musicItem)
        {
            // With _disableIfClose, the popup is made visible a frame before its content and page
            // are set.
            if (_disableIfClose)
            {
                EnableWindow(_scrollSnapUnlocked, _musicUnlockCanvasGroup);
                yield return null;
            }

            // The back action is registered before the popup shows, so the OK, close and back
            // buttons all reach OnOkClickUnlocked.
            _backButtonManager.AddAction(OnOkClickUnlocked, _backUnlockedObject);

            _unlockedNameText.text = _localizationManager.GetValue(musicItem.Localization);
            _unlockedImage.texture = _musicItems[musicItem].GetImage();

            EnableWindow(_scrollSnapUnlocked, _musicUnlockCanvasGroup);
            _scrollSnapUnlocked.ChangePage(0);

            _hasClose = true;
            _blur.Activate();
        }

        /// <summary>
        /// Hides the popup and releases the caller waiting on the unlock. The stored callback is
        /// cleared after it runs.
        /// </summary>
        private void OnOkClickUnlocked()
        {
            _scrollSnapUnlocked.ChangePage(1);
            _hasClose = false;
            _unlockCallback();
            _unlockCallback = null;
            _blur.Deactivate();
        }

        /// <summary>
        /// _hasClose is set before the coroutine starts, so a second Open in the same frame is
        /// ignored.
        /// </summary>
        public void Open()
        {
            if (!_hasClose)
            {
                _hasClose = true;
                _coroutineManager.StartCoroutine(OpenCoroutine());
            }
        }

        IEnumerator OpenCoroutine()
        {
            if (_disableIfClose)
            {
                EnableWindow(_scrollSnap, _musicCanvasGroup);
                yield return null;
            }

            _backButtonManager.AddAction(OnCloseClick, _backObject);
            _blur.Activate();

            // Opening the menu counts as seeing the new unlocks, so the static counter and the
            // badge reset.
            RuntimeGameConfig.NewUnlockedMusics = 0;
            _unlockedCountText.transform.parent.gameObject.SetActive(false);

            EnableWindow(_scrollSnap, _musicCanvasGroup);
            _scrollSnap.ChangePage(1);

            AnalyticsManager.LogOpenMusicMenu();
        }

        private void OnCloseClick()
        {
            if (_hasClose)
            {
                Close();
            }
        }

        /// <summary>
        /// Clears the blur and _hasClose, then undoes the topmost state. If the unlock popup is on
        /// page 0 it is dismissed; else if the main snap is on page 1 it goes to page 0, which
        /// OnSelectionChangeEndEvent then hides; else on page 2 the purchase banner is closed.
        /// </summary>
        public void Close()
        {
            if (_hasClose)
            {
                _blur.Deactivate();

                _hasClose = false;
                if (_scrollSnapUnlocked.CurrentPage == 0)
                {
                    OnOkClickUnlocked();
                    return;
                }
                if (_scrollSnap.CurrentPage == 1)
                {
                    _scrollSnap.ChangePage(0);
                    return;
                }
                if (_scrollSnap.CurrentPage == 2)
                {
                    _banner.CloseBanner();
                }
            }
        }

        /// <summary>
        /// Runs when the main snap settles. Reaching page 0 with no window open replays the button
        /// tweeners, passing whether a track key is remembered, and hides the menu when
        /// _disableIfClose is set.
        /// </summary>
        void OnSelectionChangeEndEvent(int page)
        {
            if (page == 0)
            {
                if (_hasClose == false)
                {
                    foreach (var item in _buttonTweeners)
                    {
                        item.Play(!string.IsNullOrEmpty(RuntimeGameConfig.MusicItemKey), _coroutineManager);
                    }

                    if (_disableIfClose)
                    {
                        DisableWindow(_scrollSnap, _musicCanvasGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the snap to the banner page. Whatever the banner result, it returns to page 1, and
        /// on success the button state and every row's status are refreshed.
        /// </summary>
        void OpenAll()
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.Button);
            AnalyticsManager.LogUnlockAllMusicTapped();

            _scrollSnap.ChangePage(2);
            _banner.OpenBanner((result) =>
            {
                if (result)
                {
                    CheckSubscription();
                    foreach (var item in _musicItems)
                    {
                        item.Value.CheckStatus();
                    }
                }
                _scrollSnap.ChangePage(1);
            }, GameEnums.BannerPlacements.musics);
        }

        /// <summary>
        /// Existing rows are destroyed first, so calling this again replaces the rows instead of
        /// adding to them. Two equal MusicModel values would make Add throw.
        /// </summary>
        private void Initialize(Dictionary<string, MusicModel> items)
        {
            if (_musicItems.Count > 0)
            {
                foreach (var item in _musicItems)
                {
                    Destroy(item.Value.gameObject);
                }
                _musicItems.Clear();
            }

            foreach (var item in items)
            {
                var menuItem = CreateItem(item);
                if (menuItem != null)
                {
                    _musicItems.Add(item.Value, menuItem);
                }
            }
        }

        private UIMusicItem CreateItem(KeyValuePair<string, MusicModel> item)
        {
            var menuItem = Instantiate(_baseItem, _scrollRect.content);
            if (menuItem != null)
            {
                // The second argument is true only for the first row created, since _musicItems is
                // still empty at that point.
                menuItem.SetItem(item, _musicItems.Count == 0);
                menuItem.gameObject.SetActive(true);
                return menuItem;
            }
            return null;
        }

        /// <summary>
        /// Besides refreshing every row, this hides the new-unlock badge but leaves the static
        /// counter unchanged.
        /// </summary>
        void OnBuySubscription()
        {
            CheckSubscription();
            _unlockedCountText.transform.parent.gameObject.SetActive(false);
            foreach (var item in _musicItems)
            {
                item.Value.CheckStatus();
            }
        }

        private void OnSharingZoomin() => _canShowBanner = false;
        private void OnSharingZoomout() => _canShowBanner = true;
    }
}
