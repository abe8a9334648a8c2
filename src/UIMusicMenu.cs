/*
 * Runs the music menu: builds one UIMusicItem per configured music, unlocks a random locked track
 * when an UnlockMusicSignal arrives and shows it on a separate unlocked page, and keeps a badge
 * counting newly unlocked tracks. Both panels are ScrollSnapBase pages: the main snap uses page 0
 * when closed, 1 for the list and 2 for the paid banner, while the unlocked snap shows on page 0
 * and hides on page 1. _hasClose records whether a panel is open and decides whether Open, Close
 * and the back button open or close. When _disableIfClose is set, panels are hidden whenever their
 * snap returns to the closed page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.UI.Extensions;

public class UIMusicMenu : MonoBehaviour, IInitializable
{
    [SerializeField] private ScrollSnapBase _scrollSnap;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Button _openAllButton;
    [SerializeField] private UIMusicItem _baseItem;
    [SerializeField] private Text _descriptionText;
    [SerializeField] protected CanvasGroup _musicCanvasGroup;
    [SerializeField] protected CanvasGroup _musicUnlockCanvasGroup;

    [Header("Unlocked")]
    [SerializeField] private ScrollSnapBase _scrollSnapUnlocked;
    [SerializeField] private RawImage _unlockedImage;
    [SerializeField] private Text _unlockedNameText;
    [SerializeField] private Button _unlockedOkButton;
    [SerializeField] private Button _unlockedCloseButton;
    [SerializeField] private UICanvasAlphaTween[] _buttonTweeners;

    [SerializeField] private Text _unlockedCountText;

    [Inject] private CoroutineManager _coroutineManager;
    [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject] private readonly UIBlackoutImage _blur;
    [Inject] private readonly LocalizationManager _localizationManager;
    [Inject] private readonly UIPaidBannerManager _banner;
    [Inject] private readonly IAPManager _iapManager;
    [Inject] private readonly AdsManager _adsManager;
    [Inject] private readonly BackButtonManager _backButtonManager;
    [Inject] private readonly SignalBus _signalBus;


    [SerializeField] protected bool _disableIfClose = true;

    public bool HasClose => _hasClose;
    private System.Action _unlockCallback;
    private readonly Dictionary<MusicsModel.MusicModel, UIMusicItem> _musicItems = new Dictionary<MusicsModel.MusicModel, UIMusicItem>();


    private bool _hasClose = false;

    /// <summary>
    /// Distinct keys let the back button manager tell the list's close action from the unlocked
    /// page's action; the buttons route clicks through these keys rather than calling handlers
    /// directly.
    /// </summary>
    private readonly object _backObject = new object();
    private readonly object _backUnlockedObject = new object();

    private void Awake()
    {
        _closeButton.onClick.AddListener(() => {
            AudioManager.PlayOneShot(GameEnums.Sounds.click);
            _backButtonManager.OnClick(_backObject);
        });

        _unlockedOkButton.onClick.AddListener(() =>
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.click);
            _backButtonManager.OnClick(_backUnlockedObject);
        });

        _unlockedCloseButton.onClick.AddListener(() =>
        {
            AudioManager.PlayOneShot(GameEnums.Sounds.click);
            _backButtonManager.OnClick(_backUnlockedObject);
        });

        _openAllButton.onClick.AddListener(OpenAll);

        _scrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChangedEvent);
        _scrollSnap.OnSelectionChangeEndEvent.AddListener(OnSelectionChangeEndEvent);
    }

    private IEnumerator Start()
    {
        if (_disableIfClose)
        {
            // Waits one frame, then hides both panels so the menu starts closed.
            yield return null;
            DisableWindow(_scrollSnap, _musicCanvasGroup);
            DisableWindow(_scrollSnapUnlocked, _musicUnlockCanvasGroup);
        }
    }

    public void Initialize()
    {
        // With no configured musics, no items are built and the badge is not checked, but the
        // subscription check and signal subscriptions still run.
        if(_runtimeGameConfig.Musics.Items != null && _runtimeGameConfig.Musics.Items.Count > 0)
        {
            Initialize(_runtimeGameConfig.Musics.Items);
            CheckNewUnlockedMusics();
        }

        CheckSubscription();

        _signalBus.Subscribe<UnlockMusicSignal>(UnlockMusicSignal);
        _signalBus.Subscribe<PlayViewerTweenSignal>(OnPlayViewerTween);
        _signalBus.Subscribe<OnBuySubscriptionSuccessfulSignal>(OnBuySubscription);
    }


    protected virtual void EnableWindow(Component go, CanvasGroup canvasGroup)
    {
        // A CanvasGroup takes priority: the panel stays active and is hidden by alpha and raycast
        // blocking, and the object is toggled only when no group is assigned; the this check skips
        // work once this component is destroyed.
        if(canvasGroup != null)
        {
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;         
        }
        else if(this != null && go != null)
        {
            go.gameObject.SetActive(true);
        }
    }

    protected virtual void DisableWindow(Component go, CanvasGroup canvasGroup)
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
        }
        else if (this != null && go != null)
        {
            go.gameObject.SetActive(false);
        }
    }

    private void CheckSubscription()
    {
        if (_iapManager.HasSubscription())
        {
            _openAllButton.transform.parent.gameObject.SetActive(false);
            _descriptionText.gameObject.SetActive(false);
            return;
        }

        // With no items, All returns true, so the unlock-all controls are hidden as well.
        if (_musicItems.All(m => m.Value.CurrentStatus != UIMusicItem.Status.Locked))
        {
            _openAllButton.transform.parent.gameObject.SetActive(false);
            _descriptionText.gameObject.SetActive(false);
        }
    }

    private void CheckNewUnlockedMusics()
    {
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
            // Locked tracks are those whose key has no entry in UnlockedMusics; one is picked
            // uniformly, e.g. with 4 locked Random.Range(0, 4) gives index 0 to 3.
            var lockedItems = _runtimeGameConfig.Musics.Items.Where(m => !_runtimeGameConfig.UnlockedMusics.ContainsKey(m.Key)).ToList();
            if (lockedItems.Any())
            {
                var rndIndex = Random.Range(0, lockedItems.Count);
                var rndItem = lockedItems.ElementAt(rndIndex);
                if (_musicItems.ContainsKey(rndItem.Value))
                {
                    _musicItems[rndItem.Value].SetStatus(UIMusicItem.Status.Unlocked);

                    // Recording the UTC unlock time under the key removes the track from future
                    // locked lists; the data is saved at once.
                    _runtimeGameConfig.UnlockedMusics.Add(rndItem.Key, System.DateTime.UtcNow);
                    _runtimeGameConfig.SaveUserData();

                    // The callback is held until OnOkClickUnlocked runs when the unlocked page is
                    // dismissed.
                    _unlockCallback = signal.Callback;
                    OpenUnlockedPage(rndItem.Value);
                    RuntimeGameConfig.NewUnlockedMusics++;
                    CheckNewUnlockedMusics();

                    AnalyticsManager.LogUnlockMusic(rndItem.Key);
                    return;
                }
            }
        }

        // If no locked track has a view, the callback runs immediately instead.
        signal.Callback.Invoke();
    }

    private void OnPlayViewerTween(PlayViewerTweenSignal signal)
    {
        if (!TutorialManager.Activate)
        {
            // On a full viewer tween, the saved track is marked playing only if it still exists
            // and is unlocked; otherwise the saved key is cleared.
            if (signal.Full)
            {
                if (!string.IsNullOrEmpty(RuntimeGameConfig.MusicItemKey))
                {
                    var musicModel = _runtimeGameConfig.Musics.Items.FirstOrDefault(m => m.Key == RuntimeGameConfig.MusicItemKey);
                    if (musicModel.Value != null && _musicItems.ContainsKey(musicModel.Value) && _musicItems[musicModel.Value].CurrentStatus == UIMusicItem.Status.Unlocked)
                    {
                        _musicItems[musicModel.Value].SetStatus(UIMusicItem.Status.Plaing);

                        foreach (var buttonTweeners in _buttonTweeners)
                        {
                            buttonTweeners.Play(true, _coroutineManager);
                        }
                        return;
                    }
                }

                RuntimeGameConfig.MusicItemKey = string.Empty;
            }
        }
    }

    private void OpenUnlockedPage(MusicsModel.MusicModel musicItem)
    {
        _coroutineManager.StartCoroutine(OpenUnlockedPageCoroutine(musicItem));
    }

    private IEnumerator OpenUnlockedPageCoroutine(MusicsModel.MusicModel musicItem)
    {
        // When panels are hidden while closed, the panel is shown a frame before its snap is
        // moved.
        if (_disableIfClose)
        {
            EnableWindow(_scrollSnapUnlocked, _musicUnlockCanvasGroup);
            yield return null;
        }

        _backButtonManager.AddAction(OnOkClickUnlocked, _backUnlockedObject);
        _unlockedNameText.text = _localizationManager.GetValue(musicItem.Localization);
        _unlockedImage.texture = _musicItems[musicItem].GetImage();
        EnableWindow(_scrollSnapUnlocked, _musicUnlockCanvasGroup);
        _scrollSnapUnlocked.ChangePage(0);
        // Setting _hasClose here makes Close treat the unlocked page as the open panel.
        _hasClose = true;
        _blur.Activate();

    }

    private void OnOkClickUnlocked()
    {
        _scrollSnapUnlocked.ChangePage(1);
        _hasClose = false;
        // Expects a callback stored by UnlockMusicSignal; it is cleared after running so it fires
        // once.
        _unlockCallback.Invoke();
        _unlockCallback = null;
        _blur.Deactivate();
    }

    public void Open()
    {
        // Open toggles: a call while a panel is open closes it instead.
        if (!_hasClose)
        {
            _adsManager.HideBanner();

            _hasClose = true;
            _coroutineManager.StartCoroutine(OpenCoroutine());
        }
        else
        {
            Close();
        }
    }

    private IEnumerator OpenCoroutine()
    {
        if (_disableIfClose)
        {
            EnableWindow(_scrollSnap, _musicCanvasGroup);
            yield return null;
        }

        _backButtonManager.AddAction(OnCloseClick, _backObject);
        _blur.Activate();
        // Opening the list resets the new-unlocks counter and hides its badge.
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
        else
        {
            Open();
        }
    }

    public void Close()
    {
        if (_hasClose)
        {
            _hasClose = false;
            _blur.Deactivate();
            // Close first dismisses the unlocked page if it is showing on page 0, which also runs
            // its held callback; otherwise it moves the list back to page 0 or closes the banner
            // shown on page 2.
            if (_scrollSnapUnlocked.CurrentPage == 0)
            {
                OnOkClickUnlocked();
                return;
            }
            else if( _scrollSnap.CurrentPage == 1)
            {
                _scrollSnap.ChangePage(0);
            }
            else if (_scrollSnap.CurrentPage == 2)
            {
                _banner.CloseBanner();
            }
        }
    }

    private void OnSelectionPageChangedEvent(int page)
    {
        // Reaching page 0 while open closes the menu, so swiping back acts like the close button;
        // other pages hide the unlocked panel, and page 0 while closed shows the ad banner again.
        if (_hasClose)
        {
            if (page == 0)
            {
                Close();
            }
            else if (_disableIfClose)
            { 
                DisableWindow(_scrollSnapUnlocked, _musicUnlockCanvasGroup);
            }
        }
        else if( page == 0)
        {
            _adsManager.ShowBanner();
        }
    }

    private void OnSelectionChangeEndEvent(int page)
    {
        // Once the snap settles on page 0, the button tweeners play forward only when a track key
        // is saved, and the list panel is hidden.
        if (page == 0)
        {
            foreach (var buttonTweeners in _buttonTweeners)
            {
                buttonTweeners.Play(!string.IsNullOrEmpty(RuntimeGameConfig.MusicItemKey), _coroutineManager);
            }

            if (_disableIfClose)
            {
                DisableWindow(_scrollSnap, _musicCanvasGroup);
            }
        }
    }

    private void OpenAll()
    {
        AudioManager.PlayOneShot(GameEnums.Sounds.click);
        AnalyticsManager.LogUnlocAllkMusicTapped();
        _scrollSnap.ChangePage(2);
        // A true result refreshes the subscription controls and each item's status; either way the
        // list returns to page 1.
        _banner.OpenBanner((bool result) =>
        {
            if (result)
            {
                CheckSubscription();
                foreach (var musicItem in _musicItems)
                {
                    musicItem.Value.CheckStatus();
                }
            }
            _scrollSnap.ChangePage(1);
        }, GameEnums.BannerPlacements.musics);
    }

    private void Initialize(Dictionary<string, MusicsModel.MusicModel> items)
    {
        // Rebuilding destroys the previous views first, so the dictionary only maps views for the
        // current models.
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
            var itemView = CreateItem(item);
            if (itemView != null)
            {
                // Keyed by model object, so Add throws if the same model appears under two keys.
                _musicItems.Add(item.Value, itemView);
            }
        }
    }

    private UIMusicItem CreateItem(KeyValuePair<string, MusicsModel.MusicModel> item)
    {
        var musicItem = Instantiate(_baseItem, _scrollRect.content);
        if (musicItem != null)
        {
            // _musicItems.Count is 0 only while creating the first view, so only that item
            // receives true.
            musicItem.SetItem(item, _musicItems.Count == 0);
            musicItem.gameObject.SetActive(true);
            return musicItem;
        }
        return null;
    }

    private void OnBuySubscription()
    {
        CheckSubscription();
        // A subscription hides the new-unlock badge and re-evaluates every item's status.
        _unlockedCountText.transform.parent.gameObject.SetActive(false);
        foreach (var musicItem in _musicItems)
        {
            musicItem.Value.CheckStatus();
        }
    }
}
