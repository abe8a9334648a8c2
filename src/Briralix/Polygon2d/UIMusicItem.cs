/*
 * Drives one row of a music list. The first instance to wake becomes a hidden template, and every
 * other row reaches the template's injected services through static properties. Other rows wire
 * their play and pause buttons and, outside the tutorial, load their cover texture one frame after
 * start. SetItem binds a track and picks Locked or Unlocked. SetStatus then updates the visuals;
 * in Plaing it loads the clip once, caches it and hands it to the audio manager, and it falls back
 * when another clip starts.
 */
using System.Collections;
using System.Collections.Generic;
using Briralix.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
	public class UIMusicItem : MonoBehaviour
	{
		public enum Status : byte
		{
			None, Locked, Unlocked, Loading, Plaing
		}

		[SerializeField]
		private Button _button;
		[SerializeField]
		private Button _playButton;
		[SerializeField]
		private Button _pauseButton;
		[SerializeField]
		private RectTransform _controllerButtons;
		[SerializeField]
		private Text _nameText;
		[SerializeField]
		private RawImage _iconImage;
		[SerializeField]
		private Image _background;
		[SerializeField]
		private UILineRenderer _lineRenderer;
		[SerializeField]
		private UILoading _loadingTweener;
		[SerializeField]
		private Color _activeColor;
		[SerializeField]
		private Color _deactiveColor;

		[Inject]
		private readonly LocalizationManager localizationManager;
		
		[Inject]
		private readonly FileManager fileManager;
		
		[Inject]
		private readonly RuntimeGameConfig runtimeGameConfig;

		[Inject]
		private readonly IAPManager iapManager;

		[Inject]
		private readonly AudioManager audioManager;

		[Inject]
		private readonly NativePopupManager nativePopupManager;
		
		[Inject]
		private readonly CoroutineManager coroutineManager;
		
		[Inject]
		private readonly SignalBus signalBus;

		/// <summary>
		/// Set by the first row to Awake; the static properties below read that row's injected
		/// fields, so other rows use the template's services rather than their own.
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

		private Status _currentStatus;
		private KeyValuePair<string, MusicsModel.MusicModel> _musicItem;
		private AudioClip _audioClip;

		public Status CurrentStatus => _currentStatus;

		private void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
				// The template hides itself and skips all button and signal wiring.
				gameObject.SetActive(false);
			}
			else
			{
				_playButton.onClick.AddListener(() =>
				{
					AnalyticsManager.PlayMusic(_musicItem.Key);
					SetStatus(Status.Plaing);		
				});
			
				_pauseButton.onClick.AddListener(() =>
				{
					SetStatus(Status.Unlocked);
				});
			
				// Lets a playing row reset itself when a different clip starts.
				_signalBus.Subscribe<OnPlayAudioClipSignal>(OnPlayAudioClip);
			}
		}

		private IEnumerator Start()
		{
			if (_instance != this)
			{
				if(!TutorialManager.Activate)
				{
					// Waits one frame before requesting the texture; the image key is passed as
					// both arguments.
					yield return null;
					_fileManager.LoadMusicTexture(_musicItem.Value.Image, _musicItem.Value.Image, SetImage);
				}
			}
		}

		public void SetItem(KeyValuePair<string, MusicsModel.MusicModel> musicItem, bool first)
		{
			_musicItem = musicItem;
			CheckStatus();

			// The first row has its connecting line hidden.
			_lineRenderer.enabled = !first;
		}

		private void OnPlayAudioClip(OnPlayAudioClipSignal signal)
		{
			// A different clip started while this row was Plaing, so CheckStatus drops the row
			// back to Locked or Unlocked.
			if (_currentStatus == Status.Plaing && signal.Clip != _audioClip)
			{
				CheckStatus();
			}
		}
		
		public void CheckStatus()
		{
			// Any one of a debug build, an active subscription or a stored unlock for this key
			// unlocks the track.
			if (DebugModeManager.isDebugBuild || _iapManager.HasSubscription() || _runtimeGameConfig.UnlockedMusics.ContainsKey(_musicItem.Key))
			{
				SetStatus(Status.Unlocked);
			}
			else
			{
				SetStatus(Status.Locked);
			}
		}

		private void SetImage(Texture2D texture)
		{
			_iconImage.texture = texture;
		}

		public Texture GetImage()
		{
			return _iconImage.texture;
		}

		public void SetStatus(Status status)
		{
			// Setting the same status again does nothing; None and Loading have no case and only
			// update _currentStatus.
			if (status == _currentStatus)
			{
				return;
			}

			switch (status)
			{
				case Status.Locked:
				{
					_background.enabled = false;
					_iconImage.color = _deactiveColor;
					_nameText.color = _deactiveColor;

					_controllerButtons.gameObject.SetActive(false);
					_nameText.text = _localizationManager.GetValue(LocalizationKey.Music_Locked_Music);
					
					_loadingTweener.Stop(true);
					_loadingTweener.gameObject.SetActive(false);

					break;
				}
				case Status.Unlocked:
				{
					_background.enabled = false;
					_iconImage.color = _activeColor;
					_nameText.color = _activeColor;

					_controllerButtons.gameObject.SetActive(true);
					_playButton.gameObject.SetActive(true);
					_pauseButton.gameObject.SetActive(false);

					_nameText.text = _localizationManager.GetValue(_musicItem.Value.Localization);

					_loadingTweener.Stop(true);
					_loadingTweener.gameObject.SetActive(false);
					
					// Stop runs before _currentStatus is updated, so when pausing it still sees
					// Plaing and halts the clip.
					Stop();

					break;
				}
				case Status.Plaing:
				{
					// A locked track cannot start playing, and returning here also leaves
					// _currentStatus unchanged.
					if (_currentStatus == Status.Locked)
					{
						return;
					}
					
					_background.enabled = true;

					_iconImage.color = _activeColor;
					_nameText.color = _activeColor;

					_controllerButtons.gameObject.SetActive(true);
					_playButton.gameObject.SetActive(false);
					_pauseButton.gameObject.SetActive(true);

					_nameText.text = _localizationManager.GetValue(_musicItem.Value.Localization);

					// Called while _currentStatus still holds the old status; LoadForPlay acts
					// only if that status is Unlocked.
					LoadForPlay();
					
					break;
				}
			}
			
			_currentStatus = status;
		}

		private void LoadForPlay()
		{
			if (_currentStatus == Status.Unlocked)
			{
				// Records the active track in a static key, which Stop clears once the audio
				// manager confirms the clip stopped.
				RuntimeGameConfig.MusicItemKey = _musicItem.Key;
				
				if (_audioClip == null)
				{
					_loadingTweener.gameObject.SetActive(true);
					_loadingTweener.Play();
					
					_pauseButton.gameObject.SetActive(false);

					// The callback checks whether the row is still Plaing before playing, so
					// pausing during the load caches the clip without starting it.
					_fileManager.LoadAudio(_musicItem.Value.Sound, result =>
					{
						if (result != null)
						{
							_audioClip = result;
						
							if (_currentStatus == Status.Plaing)
							{
								_loadingTweener.Stop(true);
								_loadingTweener.gameObject.SetActive(false);
							
								_pauseButton.gameObject.SetActive(true);

								_audioManager.PlayAudio(result);	
							}
						}
						else
						{
							// A failed load returns a still-playing row to Unlocked and shows the
							// error popup either way.
							if (_currentStatus == Status.Plaing)
							{
								SetStatus(Status.Unlocked);
							}

							_nativePopupManager.ShowPopup
							(
								LocalizationKey.Error_Media_Text,
								LocalizationKey.Unlock_Manager_Message_4,
								LocalizationKey.Ok_Button_Name,
								null,
								null
							);
						}
					});
				}
				else
				{
					_audioManager.PlayAudio(_audioClip);	
				}
			}
		}

		private void Stop()
		{
			// Only a playing row stops audio, and the key is cleared only if StopAudio returns
			// true.
			if (_currentStatus == Status.Plaing && _audioManager != null)
			{
				if (_audioManager.StopAudio(_audioClip))
				{
					RuntimeGameConfig.MusicItemKey = string.Empty;
				}
			}
		}

		private void OnDestroy()
		{
			// Rows other than the template destroy the clip they loaded.
			if (_instance != this && _audioClip != null)
			{
				Destroy(_audioClip);
			}
		}
	}
}
