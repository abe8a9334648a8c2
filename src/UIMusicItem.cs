/*
 * Drives one entry of a music list: it decides whether the track is locked or unlocked, shows the
 * matching colours, name and play/pause buttons, and loads and plays the track's audio on demand.
 * The first instance to wake becomes a hidden static holder, and every other instance reaches its
 * injected services through the static properties. SetItem must run before the buttons are used,
 * because it assigns the track and derives the status. SetStatus is the single switch for visual
 * state, and LoadForPlay and Stop rely on it storing the new status only after its switch runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class UIMusicItem : MonoBehaviour {
    /// <summary>
    /// Plaing is the only value that starts playback and None is the state before SetItem. Loading
    /// has no branch in SetStatus, so setting it changes the stored status without touching the
    /// view.
    /// </summary>
    public enum Status : byte {
        None         = 0,
        Locked       = 1,
        Unlocked     = 2,
        Loading      = 3,
        Plaing       = 4,
    }

    [SerializeField] private Button _button;
    [SerializeField] private Button _playButton;
    [SerializeField] private Button _pauseButton;
    [SerializeField] private RectTransform _controllerButtons;
    [SerializeField] private Text _nameText;
    [SerializeField] private RawImage _iconImage;
    [SerializeField] private Image _background;
    [SerializeField] private UILineRenderer _lineRenderer;
    [SerializeField] private UILoading _loadingTweener;

    [SerializeField] private Color _activeColor;
    [SerializeField] private Color _deactiveColor;

    [Inject] private readonly LocalizationManager localizationManager;
    [Inject] private readonly FileManager fileManager;
    [Inject] private readonly RuntimeGameConfig runtimeGameConfig;
    [Inject] private readonly IAPManager iapManager;
    [Inject] private readonly AudioManager audioManager;
    [Inject] private readonly NativePopupManager nativePopupManager;
    [Inject] private readonly CoroutineManager coroutineManager;
    [Inject] private readonly SignalBus signalBus;

    /// <summary>
    /// Set by the first Awake and never reassigned here; all the static service properties below
    /// read that object's injected fields.
    /// </summary>
    private static UIMusicItem _instance;
    private static LocalizationManager _localizationManager => _instance.localizationManager;
    private static FileManager _fileManager => _instance.fileManager;
    private static RuntimeGameConfig _runtimeGameConfig => _instance.runtimeGameConfig;
    private static IAPManager _iapManager => _instance.iapManager;
    private static AudioManager _audioManager => _instance.audioManager;
    private static NativePopupManager _nativePopupManager => _instance.nativePopupManager;
    private static CoroutineManager _coroutineManager => _instance.coroutineManager;
    private static SignalBus _signalBus => _instance.signalBus;
    public  Status CurrentStatus => _currentStatus;

    private Status _currentStatus;
    /// <summary>
    /// Key is used for analytics, the unlock check and RuntimeGameConfig.MusicItemKey; Value
    /// supplies the image, sound and localization keys.
    /// </summary>
    private KeyValuePair<string, MusicsModel.MusicModel> _musicItem;
    private AudioClip _audioClip;

    #region MONOBEHAVOUR

    private void Awake() {
        // The first instance is only a holder for services and is hidden; it wires no buttons and
        // subscribes to no signals.
        if (_instance == null) {
            _instance = this;
            gameObject.SetActive(false);
        }
        else {
            _playButton.onClick.AddListener(() => {
                AnalyticsManager.PlayMusic(_musicItem.Key);

                SetStatus(Status.Plaing);
            });
            _pauseButton.onClick.AddListener(() => {
                SetStatus(Status.Unlocked);
            });

            _signalBus.Subscribe<OnPlayAudioClipSignal>(OnPlayAudioClip);
        }
    }
    #endregion
    private void OnPlayAudioClip(OnPlayAudioClipSignal signal) {
        // When another clip starts while this item plays, CheckStatus demotes this item to
        // Unlocked or Locked; its own clip is ignored.
        if (_currentStatus == Status.Plaing && signal.Clip != _audioClip) {
            CheckStatus();
        }
    }

    #region Init

    /// <summary>
    /// Инициализация данных для всей страницы
    /// </summary>
    public void SetItem(KeyValuePair<string, MusicsModel.MusicModel> musicItem, bool first) {
        _musicItem = musicItem;
        // Status is derived before anything else, so the Unlocked or Locked branch fills in the
        // label; if the status is unchanged, SetStatus returns early and the label is left as it
        // was.
        CheckStatus();

        _fileManager.LoadMusicTexture(musicItem.Value.Image, musicItem.Value.Image, SetImage);
        _lineRenderer.enabled = !first;
    }

    public void CheckStatus() {
        // Debug builds and active subscriptions unlock every track; otherwise only keys found in
        // UnlockedMusics are unlocked.
        if (DebugModeManager.isDebugBuild || _iapManager.HasSubscription() || _runtimeGameConfig.UnlockedMusics.ContainsKey(_musicItem.Key)) {
            SetStatus(Status.Unlocked);
        }
        else {
            SetStatus(Status.Locked);
        }
    }

    /// <summary>
    /// Подгружаем иконку у медиаэлемента
    /// </summary>
    private void SetImage(Texture2D texture) {               
        _iconImage.texture = texture;
    }

    public Texture GetImage() {
        return _iconImage.texture;
    }

    public void SetStatus(Status status) {
        if (status == _currentStatus)
            return;

        switch (status) {
        case Status.Locked:
            _background.enabled = false;
            _iconImage.color = _deactiveColor;
            _nameText.color = _deactiveColor;
            _controllerButtons.gameObject.SetActive(false);
            _nameText.text = _localizationManager.GetValue(GameEnums.LocalizationKey.MUSICS_LOCKED);

            _loadingTweener.Stop(true);
            _loadingTweener.gameObject.SetActive(false);
            break;
        case Status.Unlocked:
            _background.enabled = false;
            _iconImage.color = _activeColor;
            _nameText.color = _activeColor;
            _controllerButtons.gameObject.SetActive(true);
            _playButton.gameObject.SetActive(true);
            _pauseButton.gameObject.SetActive(false);
            _nameText.text = _localizationManager.GetValue(_musicItem.Value.Localization);

            _loadingTweener.Stop(true);
            _loadingTweener.gameObject.SetActive(false);

            // Stop runs while _currentStatus still holds the previous value, so audio is stopped
            // only when leaving Plaing.
            Stop();
            break;
        case Status.Plaing:
            // An item in Unlocked or None can move here; from Locked the method returns before the
            // stored status changes.
            if (_currentStatus == Status.Locked)
                return;

            _background.enabled = true;
            _iconImage.color = _activeColor;
            _nameText.color = _activeColor;
            _controllerButtons.gameObject.SetActive(true);
            _playButton.gameObject.SetActive(false);
            _pauseButton.gameObject.SetActive(true);
            _nameText.text = _localizationManager.GetValue(_musicItem.Value.Localization);

            // LoadForPlay still sees the old status because _currentStatus is assigned after the
            // switch, and it plays only when that old status was Unlocked.
            LoadForPlay();
            break;
        }

        _currentStatus = status;
    }

    private void LoadForPlay() {
        if (_currentStatus == Status.Unlocked) {
            // Marks this track as the current one globally; Stop clears it again.
            RuntimeGameConfig.MusicItemKey = _musicItem.Key;

            if (_audioClip == null) {
                _loadingTweener.gameObject.SetActive(true);
                _loadingTweener.Play();
                _pauseButton.gameObject.SetActive(false);

                _fileManager.LoadAudio(_musicItem.Value.Sound, (AudioClip result) => {
                    if (result != null) {
                        _audioClip = result;

                        // The clip is cached even if the user paused during loading; it starts
                        // only if the item is still in Plaing when loading ends.
                        if (_currentStatus == Status.Plaing) {
                            _loadingTweener.Stop(true);
                            _loadingTweener.gameObject.SetActive(false);
                            _pauseButton.gameObject.SetActive(true);

                            _audioManager.PlayAudio(result);
                        }
                    }
                    else {
                        _nativePopupManager.ShowPopup(GameEnums.LocalizationKey.ATTENTION, GameEnums.LocalizationKey.MUSICS_ITEM_ERROR_MESSAGE, 
                                                    GameEnums.LocalizationKey.OK_BUTTON, (Action) null, (Action) null);
                        // A failed load returns an item that is still playing to Unlocked or
                        // Locked through CheckStatus.
                        if (_currentStatus == Status.Plaing) {
                            CheckStatus();
                        }
                    }
                });
            }
            else {
                _audioManager.PlayAudio(_audioClip);
            }
        }
    }

    private void Stop() {
        // MusicItemKey is cleared only when this item was playing and the audio manager reports
        // that it stopped this clip.
        if (_currentStatus == Status.Plaing && _audioManager != null && _audioManager.StopAudio(_audioClip)) {
            RuntimeGameConfig.MusicItemKey = string.Empty;
        }
    }

    private void OnDestroy() {
        // Only instances other than the static holder release the texture keyed by their image and
        // their cached clip.
        if (_instance != this) {
            _fileManager.UnloadImageTexture(_musicItem.Value.Image);

            if(_audioClip != null) Destroy(_audioClip);
        }
    }

    #endregion
}
